using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using DeviceCommunication.Logging;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Runs the EN50530 MPPT test of one device from the MPPT measurement view. The start and stop
    /// commands of the shared MultiDeviceParameters broadcast messages; every loaded view of a
    /// device that is not already testing records that device's measured voltage, power and MPPT
    /// efficiency once a second.
    /// </summary>
    public class MPPTMeasurementViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; RaisePropertyChanged(nameof(SelectedDevice)); }
        }

        private MPPTMeasurementView View { get; set; }

        private ReadValue ReadValue = new ReadValue();

        /// <summary>
        /// Points of the static test, one per second of run time.
        /// </summary>
        public ObservableCollection<MPPTCalculationParams> StaticPoints { get; set; }

        private double staticEfficiency;
        /// <summary>
        /// Mean MPPT efficiency of the last static test, in percent.
        /// </summary>
        public double StaticEfficiency
        {
            get { return staticEfficiency; }
            set { staticEfficiency = value; OnPropertyChanged(nameof(StaticEfficiency)); }
        }

        private ObservableCollection<MPPTCalculationParams> individualPoints;
        /// <summary>
        /// Points of the dynamic test run selected in the table.
        /// </summary>
        public ObservableCollection<MPPTCalculationParams> IndividualPoints
        {
            get { return individualPoints; }
            set { individualPoints = value; OnPropertyChanged(nameof(IndividualPoints)); }
        }

        public MPPTMeasurementViewModel(DeviceModel device, MPPTMeasurementView view)
        {
            SelectedDevice = device;
            View = view;
            StaticPoints = new ObservableCollection<MPPTCalculationParams>();
            IndividualPoints = new ObservableCollection<MPPTCalculationParams>();
        }

        /// <summary>
        /// The test messages are received only while the view is loaded, so a hidden view does not
        /// start a second test on the same device.
        /// </summary>
        public void OnLoad()
        {
            if (!WeakReferenceMessenger.Default.IsRegistered<MultiDeviceMPPTStartMessageItem>(this))
            {
                WeakReferenceMessenger.Default.Register<MultiDeviceMPPTStartMessageItem>(this, (ob, item) => { OnStartStaticTest(); });
                WeakReferenceMessenger.Default.Register<MultiDeviceMPPTStopMessageItem>(this, (ob, item) => { OnStopTest(); });
                WeakReferenceMessenger.Default.Register<MultiDeviceDynamicMPPTStartMessageItem>(this, (ob, item) => { OnStartDynamicTest(); });
                WeakReferenceMessenger.Default.Register<MultiDeviceDynamicMPPTStopMessageItem>(this, (ob, item) => { OnStopTest(); });
            }
        }

        public void OnUnload()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        /// <summary>
        /// The tab header names the test shown, "Static" or "Dynamic".
        /// </summary>
        public void onTabChanged(string tabName)
        {
            SelectedDevice.Module.MultiDeviceParams.SelectedTest = tabName;
        }

        /// <summary>
        /// Writes the chosen EN50530 test type to the device and reads back the type it took.
        /// </summary>
        public void onSelectedTestChanged()
        {
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead && SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.Name != null)
            {
                string testName = SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.Name;
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimENCurveTestType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + testName);
                var testType = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimENCurveTestType);
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.Name = SelectedDevice.Module.PVSIMDeviceModel.TestType.FirstOrDefault(x => x.ToLowerInvariant().Contains(testType.ToLowerInvariant()));
            }
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead = false;
        }

        /// <summary>
        /// Shows the points of the dynamic test run at index; -1 (no row) leaves the chart as it
        /// is.
        /// </summary>
        public void PlotIndividualGraph(int index)
        {
            if (index >= 0 && index < SelectedDevice.Module.MPPTTestDeviceModel.DynamicTableParameters.Count)
            {
                IndividualPoints = SelectedDevice.Module.MPPTTestDeviceModel.DynamicTableParameters[index].Points;
            }
        }

        /// <summary>
        /// Waits the stabilization time, then records for the run time.
        /// </summary>
        private void OnStartStaticTest()
        {
            if (SelectedDevice.Module.MPPTTestDeviceModel.TestRunning)
            {
                return;
            }
            SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = true;
            StaticPoints.Clear();
            StaticEfficiency = 0;
            Task.Run(() =>
            {
                try
                {
                    Thread.Sleep(TimeSpan.FromSeconds(SelectedDevice.Module.MultiDeviceParams.StabilizationTime));
                    StaticEfficiency = RecordRun(StaticPoints);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                }
                finally
                {
                    SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = false;
                }
            });
        }

        /// <summary>
        /// Records one run after another, each after the waiting time, until the test is stopped;
        /// every run becomes a row of the dynamic table.
        /// </summary>
        private void OnStartDynamicTest()
        {
            if (SelectedDevice.Module.MPPTTestDeviceModel.TestRunning)
            {
                return;
            }
            SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = true;
            SelectedDevice.Module.MPPTTestDeviceModel.DynamicTableParameters.Clear();
            Task.Run(() =>
            {
                try
                {
                    int testNo = 1;
                    while (SelectedDevice.Module.MPPTTestDeviceModel.TestRunning)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(SelectedDevice.Module.MultiDeviceParams.WaitingTime));
                        var run = new DynamicTestTableParams() { TestNo = testNo++, StartTime = DateTime.Now.ToLongTimeString() };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.MPPTTestDeviceModel.DynamicTableParameters.Add(run);
                        });
                        run.Efficiency = RecordRun(run.Points);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                }
                finally
                {
                    SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = false;
                }
            });
        }

        private void OnStopTest()
        {
            SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = false;
        }

        /// <summary>
        /// Reads voltage, power and MPPT efficiency once a second for the run time (at least one
        /// reading), or until the test is stopped, and returns the mean efficiency.
        /// </summary>
        private double RecordRun(ObservableCollection<MPPTCalculationParams> points)
        {
            double sum = 0;
            int count = 0;
            int samples = Math.Max(1, (int)SelectedDevice.Module.MultiDeviceParams.RunTime);
            for (int i = 0; i < samples && SelectedDevice.Module.MPPTTestDeviceModel.TestRunning; i++)
            {
                double voltage = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);
                double power = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasPower);
                double mppt = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimMeasMppt);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    points.Add(new MPPTCalculationParams()
                    {
                        TableVoltPow = DateTime.Now.ToLongTimeString(),
                        Voltage = voltage,
                        Power = power,
                        MPPT = mppt.ToString(CultureInfo.InvariantCulture)
                    });
                });
                sum += mppt;
                count++;
                Thread.Sleep(1000);
            }
            return count > 0 ? Math.Round(sum / count, 2) : 0;
        }
    }
}

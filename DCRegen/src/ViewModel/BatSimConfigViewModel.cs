/*
 * Lets the user configure a battery simulator module over the device's command channel and edit
 * its SOC, OCV and series-resistance table in a grid. Reads start from ReadSettings, which runs
 * ReadBatterySimData on a BackgroundWorker, or from the command handlers. Each read fills the
 * shared BatterySimDeviceModel, and in table mode also the point arrays, their list copies and the
 * bound BatSimGraphParamsCollection. User edits to the table size and the selected profile are
 * written back by property-changed handlers, which use IsJustRead to tell values just read from
 * the device apart from user edits. Row commands edit the grid and renumber Index, saving checks
 * the rows before writing them, and tables can be saved to or loaded from CSV files kept per
 * device serial number.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using DeviceCommunication.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using DCRegen.Controls;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Brushes = System.Windows.Media.Brushes;
namespace DCRegen.ViewModel
{
    public class BatSimConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field only; the setter raises no change notification.
        /// </summary>
        DeviceModel? _selectedDevice;
        public DeviceModel? SelectedDevice { 
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }
        /// <summary>
        /// Runs ReadBatterySimData off the UI thread for ReadSettings; its completion handler
        /// clears the loading indicator.
        /// </summary>
        BackgroundWorker readSettingsworker = new BackgroundWorker();
        /// <summary>
        /// Every device query in this class goes through this helper, by device and command name,
        /// as a string or as a double.
        /// </summary>
        ReadValue ReadValue = new ReadValue();
        /// <summary>
        /// Points from the last device read, one array per column. LoadProfileGraphDataPoints
        /// replaces an array only when its reply is non-empty. getProfileGraphDataPoints reads all
        /// three arrays at the same positions, so OCV and resistance need at least as many entries
        /// as SOC.
        /// </summary>
        public double[] OCVValue { get; set; }
        public double[] SOCValue { get; set; }
        public double[] SeriesResValue { get; set; }

        /// <summary>
        /// List copies of the same points. Unlike the arrays they can grow: the table-size handler
        /// pads them with zeros up to the new size.
        /// </summary>
        public List<double> OCVValue1 { get; set; }
        public List<double> SOCValue1 { get; set; }
        public List<double> SeriesResValue1 { get; set; }
        /// <summary>
        /// Holds the name resolved from the device's reply after the last profile selection written
        /// by this class.
        /// </summary>
        string batteryProfileSelected { get; set; }
        public RelayCommand SaveProfileCommand { get; set; }
        public RelayCommand DeleteProfileCommand { get; set; }
        public RelayCommand DeleteAllProfileCommand { get; set; }
        public RelayCommand CreateNewProfileCommand { get; set; }
        public RelayCommand InsertStepCommand { get; set; }
        public RelayCommand InsertStepBelowCommand { get; set; }
        public RelayCommand DeleteStepCommand { get; set; }
        public RelayCommand ClearAllStepsCommand { get; set; }
        public RelayCommand SaveTableToFileCommand { get; set; }
        public RelayCommand LoadTableCommand { get; set; }
        BatSimConfigView Views { get; set; }
        /// <summary>
        /// Per-device folder, rebuilt from BatSimDirectory and the serial number each time a table
        /// is saved or loaded.
        /// </summary>
        string BatSimpath = "";
        /// <summary>
        /// A relative path, so it resolves against the process's current directory when files are
        /// read or written.
        /// </summary>
        static readonly string BatSimDirectory = Path.Combine("Resources", "BatSim");
        /// <summary>
        /// The device must already have Module.BatterySimDeviceModel and its BatSimTableSize set,
        /// because both are dereferenced here. The view is kept so the row commands can read and
        /// set the selection in its OCVEditorControl.
        /// </summary>
        public BatSimConfigViewModel(DeviceModel Device, BatSimConfigView view)
        {
            SelectedDevice = Device;
            Views = view;
            readSettingsworker.DoWork += ReadResettingsworker_DoWork;
            readSettingsworker.RunWorkerCompleted+= ReadResettingsworker_RunWorkerCompleted;
            // Each command runs its handler on the caller's thread. Only OnCreateNewProfileCommand
            // hands its work to a pool thread.
            SaveProfileCommand = new RelayCommand(() => OnSaveProfileCommand());
            DeleteProfileCommand = new RelayCommand(() => OnDeleteProfileCommand());
            DeleteAllProfileCommand = new RelayCommand(() => OnDeleteAllProfileCommand());
            CreateNewProfileCommand = new RelayCommand(() => OnCreateNewProfileCommand());
            InsertStepCommand = new RelayCommand(() => OnInsertStepCommand());
            InsertStepBelowCommand = new RelayCommand(() => OnInsertStepBelowCommand());
            DeleteStepCommand = new RelayCommand(() => OnDeleteStepCommand());
            ClearAllStepsCommand = new RelayCommand(() => OnClearAllStepsCommand());
            SaveTableToFileCommand = new RelayCommand(() => OnSaveTable());
            LoadTableCommand = new RelayCommand(() => getTablePoints());
            // The list copies start empty and are filled by the first LoadProfileGraphDataPoints.
            OCVValue1 = new List<double>();
            SOCValue1 = new List<double>();
            SeriesResValue1 = new List<double>();
            // Removing this instance's handler before adding it keeps this view model subscribed
            // only once to this table-size object.
            SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.PropertyChanged -= BatSimTableSize_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.PropertyChanged += BatSimTableSize_PropertyChanged;

        }

        /// <summary>
        /// BackgroundWorker raises this event even when DoWork threw, so the loading indicator is
        /// cleared after every read.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {

            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
        }

        /// <summary>
        /// Runs on a pool thread. ReadBatterySimData marshals only its catalogue update to the
        /// dispatcher.
        /// </summary>
        private void ReadResettingsworker_DoWork(object? sender, DoWorkEventArgs e)
        {
           ReadBatterySimData();
        }
        /// <summary>
        /// A call made while a read is still running is ignored, so two reads never overlap on the
        /// worker. The loading message is sent before the worker starts.
        /// </summary>
        public void ReadSettings()
        {
            if(!readSettingsworker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
               
                readSettingsworker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Reads the model type, then the catalogue of profile names, then the current selection.
        /// Only when a profile is selected does it go on to read the parameter values. It runs on
        /// the worker thread from ReadSettings and directly on the caller's thread from the delete
        /// handlers.
        /// </summary>
        void ReadBatterySimData()
        {

            // The type reply is matched as a substring: the first model whose name contains it,
            // ignoring case, becomes the current model. For example a reply of "abc" would match a
            // model named "xABCy".
            var batteryType = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileType);
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel = SelectedDevice.Module.BatterySimDeviceModel.BatterySimModels.FirstOrDefault(x => x.Name.
            ToLowerInvariant().Contains(batteryType.ToLowerInvariant()));
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = false;
            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel != null) 
            { 
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The catalogue is a bound collection, so it is rebuilt on the dispatcher.
                        // The reply is comma-separated. Empty entries and the device's two "not
                        // found" replies, compared trimmed and ignoring case, are skipped. Each
                        // name that is kept is trimmed before it is added.
                        var profileNames = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfilecatalogue).Split(',');
                        if (profileNames.Length != 0)
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Clear();
                            foreach (var profile in profileNames)
                            {
                                if (!string.IsNullOrEmpty(profile) && profile.Trim().ToLower() != "NO Table Models Profile FOUND".ToLower() && profile.Trim().ToLower() != "NO Battery Model profile FOUND".ToLower())
                                {
                                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Add(profile.Trim());
                                }
                            }
                        }
                    });

                // Either of the two "not selected" replies, compared ignoring case, marks no
                // profile as selected and ends the read without touching the parameter values.
                var profName = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                if (profName.ToLowerInvariant() == "Table Model profile Not Selected".ToLowerInvariant() || profName.ToLowerInvariant() == "Battery Model profile Not Selected".ToLowerInvariant())
                {
                    SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = false;
                }
                else
                {
                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                    // The device's name is matched exactly against catalogue entries, trimmed and
                    // ignoring case. If nothing matches, Name becomes null.
                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant().Trim() == profName.ToLowerInvariant().Trim());
                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;
                    SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    // Parameter values are read only after a selection has been confirmed. They
                    // are read on the same thread as the rest of this method.
                    BatterySimModeReadSettings();
                }
            }
        }
        /// <summary>
        /// Fills the parameter fields for the current model's mode. The Thevenin branch reads
        /// value, maximum and minimum for nine parameters. The table branch reads five of them with
        /// their limits, the series count without limits, then the table size and the table points.
        /// Any other mode reads nothing. IsJustRead is set before each Value is assigned; this
        /// class's own handlers check that flag to avoid sending a value back.
        /// </summary>
        public void BatterySimModeReadSettings()
        {
            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.ThevenineModel)
            {
                // Full and empty voltage are both limited by the same max and min commands, so
                // they always get the same range.
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimFullVoltage);
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMax);
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMin);

                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimEmptyVoltage);
                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMax);
                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMin);

                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesResistance);
                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesResistanceMax);
                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesResistanceMin);

                SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacity);
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacityMax);
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacityMin);

                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrent);
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrentMax);
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrentMin);

                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrent);
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrentMax);
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrentMin);

                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimInitialSOC);
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSOCMax);
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSOCMin);

                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallel);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMin);

                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeries);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesMin);

            }
            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
            {
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacity);
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacityMax);
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacityMin);

                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrent);
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrentMax);
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrentMin);

                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrent);
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrentMax);
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrentMin);

                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimInitialSOC);
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSOCMax);
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSOCMin);

                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallel);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMin);

                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = true;
                // In table mode only the value of the series count is read. Its limits keep
                // whatever they held from an earlier read.
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeries);

                // With IsJustRead set, this assignment reaches BatSimTableSize_PropertyChanged but
                // sends nothing to the device. That handler also clears the flag before it
                // returns.
                SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimTableSize);
                SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.IsJustRead= false;
                // Reads the SOC, OCV and resistance points and rebuilds the grid rows from them.
                getProfileGraphDataPoints();
            }
        }

        /// <summary>
        /// Handles a user change of the selected profile. It writes the name in quotes, reads the
        /// selection back and resolves it to a catalogue entry, then reads that profile's settings
        /// on a pool thread. A change made while IsJustRead is set, or one that leaves the name
        /// null, is not written.
        /// </summary>
        private void SelectedBatSimProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead && SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name!=null)
            {
                // The set command is followed by a space and the trimmed name in double quotes; a
                // profile named Cell1 is sent with "Cell1" after the command.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSelect,
                   SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name.Trim() + "\"");
                // The device's reply, not the name the user chose, decides the final selection.
                var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                // The reply is assigned under IsJustRead, so if the assignment re-enters this
                // handler nothing is written again. If the reply matches no catalogue entry, the
                // name becomes null.
                SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant().Trim() == res.ToLowerInvariant().Trim());
                batteryProfileSelected = SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name;
                // The settings read runs off the calling thread under the loading indicator. It
                // starts 300 ms after the selection was written and only then marks a profile as
                // selected.
                Task.Run(() =>
                {
                    try
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                        System.Threading.Thread.Sleep(300);
                        BatterySimModeReadSettings();
                        SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Profile Selected - " + ex.Message);
                    }
                    finally
                    {
                        // Clears the flag on the model and the loading state even when the read
                        // throws.
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = false;
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            
            }
            // Cleared on every path, including when nothing was written, so the next user change
            // is written.
            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;
        }
        /// <summary>
        /// Writes a table size entered by the user, reads the size back, then rebuilds the grid
        /// with that many rows from the device's points. Only changes to Value are handled, and
        /// only while IsJustRead is clear.
        /// </summary>
        private void BatSimTableSize_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimTableSize,
                         SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.Value.ToString(CultureInfo.InvariantCulture));
                        // The read-back is assigned under IsJustRead, so the nested change
                        // notification skips the write block. The device's value replaces the
                        // typed one.
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimTableSize);

                        // Reloads the points from the device. The rows below are built from the
                        // list copies, not from the arrays.
                        LoadProfileGraphDataPoints();
                        Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                            });

                        // Rows past the points the device returned are padded with zeros. The OCV
                        // array's length decides where padding starts, and all three lists are
                        // padded together. With a size of 5 and three OCV points, passes 3 and 4
                        // append 0 to each list, so rows 4 and 5 are all zero. The size is
                        // compared as a double, so 4.5 also gives five rows.
                        for (int i = 0; i < SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.Value; i++)
                        {
                            if (i >= OCVValue.Length)
                            {
                                OCVValue1.Add(0);
                                SOCValue1.Add(0);
                                SeriesResValue1.Add(0);
                            }
                            // Invoke is synchronous, so the lambda reads the loop variable while
                            // it still holds this pass's value.
                            Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams()
                                    {
                                        OCV = OCVValue1[i],
                                        SOC = SOCValue1[i],
                                        SeriesResistance = SeriesResValue1[i],
                                        Index = i + 1
                                    });
                                });

                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + ex.Message);
                    }
                }
                // Cleared after every Value change, so after a read-back the flag is down again
                // for the next user edit.
                SelectedDevice.Module.BatterySimDeviceModel.BatSimTableSize.IsJustRead = false;
            }
        }
        /// <summary>
        /// Fetches the SOC, OCV and resistance points as comma-separated replies. Surrounding
        /// quotes are trimmed from each value, which is parsed with the invariant culture. Both the
        /// array and the list copy are filled.
        /// </summary>
        public void LoadProfileGraphDataPoints()
        {
            string response = string.Empty;
            response = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableSOCPoints);
            // A null or empty reply leaves that column's array and list as they were. The three
            // columns can therefore come from different reads. A value that does not parse throws
            // out of this method.
            if (!string.IsNullOrEmpty(response))
            {
                SOCValue1.Clear();
                // Each block sizes its array from the number of comma-separated items and clears
                // its list first, so both hold exactly the points of that reply.
                SOCValue = new double[response.Split(',').Length];
                string[] vals = response.Split(',');
                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    // A reply of "0","50","100" gives 0, 50 and 100 once the quotes are stripped,
                    // in an array and a list of length three.
                    vals[i] = vals[i].Trim('"');
                    SOCValue[i] = double.Parse(vals[i], CultureInfo.InvariantCulture);
                    SOCValue1.Add(double.Parse(vals[i], CultureInfo.InvariantCulture));
                }
            }
            response = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableOCVPoints);
            if (!string.IsNullOrEmpty(response))
            {
                OCVValue1.Clear();

                OCVValue = new double[response.Split(',').Length];
                string[] vals = response.Split(',');
                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    vals[i] = vals[i].Trim('"');
                    OCVValue[i] = double.Parse(vals[i], CultureInfo.InvariantCulture);
                    OCVValue1.Add(double.Parse(vals[i], CultureInfo.InvariantCulture));
                }
            }
            response = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableResistancePoints);
            if (!string.IsNullOrEmpty(response))
            {
                SeriesResValue1.Clear();

                SeriesResValue = new double[response.Split(',').Length];
                string[] vals = response.Split(',');
                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    vals[i] = vals[i].Trim('"');
                    SeriesResValue[i] = double.Parse(vals[i], CultureInfo.InvariantCulture);
                    SeriesResValue1.Add(double.Parse(vals[i], CultureInfo.InvariantCulture));

                }
            }
        }
        /// <summary>
        /// Used after a device read. It rebuilds the grid from the arrays, one row per SOC point
        /// with a 1-based Index, and reads OCV and resistance at the same positions. The clear and
        /// each add run on the dispatcher because the collection is bound.
        /// </summary>
        void getProfileGraphDataPoints()
        {
            LoadProfileGraphDataPoints();
            Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                });

            for (int i = 0; i < SOCValue.Length; i++)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams()
                        {
                            OCV = OCVValue[i],
                            SOC = SOCValue[i],
                            SeriesResistance = SeriesResValue[i],
                            Index = i + 1
                        });
                    });
            }
        }
        /// <summary>
        /// Inserts an empty row above the selected row, or at the top when nothing is selected,
        /// then renumbers every row. A selected item not found in the collection gives IndexOf -1;
        /// that case and index 0 both insert at the top. With the selected row at index 2, the new
        /// row takes index 2 and the old row moves to 3.
        /// </summary>
        void OnInsertStepCommand()
        {
            int currIndex = 0;

            //if there is a selected row insert the curve point above
            if (Views.OCVEditorControl.SelectedItem != null)
            {
                currIndex = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.IndexOf(Views.OCVEditorControl.SelectedItem as BatSimGraphParams);

                BatSimGraphParams curve = new BatSimGraphParams();

                if (currIndex > 0)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Insert(currIndex, curve);
                }
                else
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Insert(0, curve);
                }
            }
            else        // no row selected insert at the top
            {

                BatSimGraphParams curve = new BatSimGraphParams();

                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Insert(0, curve);
            }
           
            // Renumbering keeps each Index equal to position plus one. After inserting above
            // displayed row 3, the new row becomes 3 and the old one 4. Each update runs
            // synchronously on the dispatcher, so the loop variable is read correctly.
            for (int i = 0; i < SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count; i++)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection[i].Index = i + 1;
                    });
            }
        }
        /// <summary>
        /// Works like OnInsertStepCommand but places the new row directly after the selection. A
        /// selection at index 2 puts the new row at index 3, shown as row 4. A selection not found
        /// in the collection falls back to the top.
        /// </summary>
        void OnInsertStepBelowCommand()
        {
            int currIndex = 0;

            //if there is a selected row insert the curve point below
            if (Views.OCVEditorControl.SelectedItem != null)
            {
                currIndex = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.IndexOf(Views.OCVEditorControl.SelectedItem as BatSimGraphParams);

                BatSimGraphParams curve = new BatSimGraphParams();

                if (currIndex >= 0)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Insert(currIndex + 1, curve);
                }
                else
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Insert(0, curve);
                }
            }
            else        // no row selected insert at the top
            {

                BatSimGraphParams curve = new BatSimGraphParams();

                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Insert(0, curve);
            }
           
            for (int i = 0; i < SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count; i++)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection[i].Index = i + 1;
                    });
            }
        }
        /// <summary>
        /// Removes the selected row, moves the grid selection, then renumbers. The row that was
        /// above the deleted one becomes selected; if the first row was deleted, the row that moved
        /// into first place is selected. For example, deleting index 3 selects index 2, and
        /// deleting index 0 selects the new index 0.
        /// </summary>
        void OnDeleteStepCommand()
        {
            if (Views.OCVEditorControl.SelectedItem != null)
            {
                if (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Contains(Views.OCVEditorControl.SelectedItem as BatSimGraphParams))
                {
                    int curIndex = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.IndexOf(Views.OCVEditorControl.SelectedItem as BatSimGraphParams);
                    if (curIndex == 0)
                    {
                        curIndex = 1;
                    }
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Remove(Views.OCVEditorControl.SelectedItem as BatSimGraphParams);
                    if (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count > 0)
                    {
                        // Nothing is selected once the last row is gone, because the count check
                        // skips this step.
                        Views.OCVEditorControl.SelectedItem = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection[curIndex - 1];
                    }

                }
            }
            // Renumbering runs even when nothing was selected or deleted.
            for (int i = 0; i < SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count; i++)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection[i].Index = i + 1;
                    });
            }
        }
        /// <summary>
        /// Clears all table rows, but only after the user confirms. Nothing is sent to the device.
        /// </summary>
        void OnClearAllStepsCommand()
        {
            RadWindow.Confirm(new DialogParameters
            {
                Content = "Are you sure you want to delete the profile list?",
                OkButtonContent = "Yes",
                CancelButtonContent ="No",
                Closed = OnConfirmationClearProfileWindowClosed,
                Owner = Application.Current.MainWindow
            });
          

        }
        private void OnConfirmationClearProfileWindowClosed(object? sender, WindowClosedEventArgs? e)
        {
            {
                // Any result other than true, including a dialog closed without a choice, leaves
                // the rows untouched.
                if (e.DialogResult == true)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                }
            }
        }

        /// <summary>
        /// In table mode, builds three comma-separated strings (SOC, OCV and resistance) with three
        /// decimals in the invariant culture. It then checks the rows, and only if they pass does
        /// it write the size, the three point lists and the save command. Other modes send only the
        /// save command.
        /// </summary>
        void OnSaveProfileCommand()
        {
            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
            {
                StringBuilder sb = new StringBuilder();
                StringBuilder sbocv = new StringBuilder();
                StringBuilder sbxs = new StringBuilder();
                string x = "";

                string y = "";

                string z = "";
                foreach (var UD in SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection)
                {
                    // A row with OCV 3.7 formats as 3.700. Rows with SOC 0, 50 and 100 give
                    // 0.000,50.000,100.000, because each builder adds a comma before every value
                    // except its first.
                    y = UD.OCV.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                    x = UD.SOC.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                    z = UD.SeriesResistance.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                    if (sb.Length >= 1)
                    {
                        sb.Append("," + x);
                    }
                    else
                    {
                        sb.Append(x);
                    }
                    if (sbocv.Length >= 1)
                    {
                        sbocv.Append("," + y);
                    }
                    else
                    {
                        sbocv.Append(y);
                    }
                    if (sbxs.Length >= 1)
                    {
                        sbxs.Append("," + z);
                    }
                    else
                    {
                        sbxs.Append(z);
                    }
                }
                var source = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection;
                // Comparing the rows with a copy sorted by SOC shows whether they are already
                // ascending. For SOCs 0, 60, 40, 100 the sorted copy is 0, 40, 60, 100; position 1
                // differs, so isEqual becomes false.
                var target = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.OrderBy(x => x.SOC).ToList();

                bool isEqual = true;
                bool isDuplicates = false;
                double res = 0;


                for (int i = 0; i < source.Count; i++)
                {
                    res = (Convert.ToDouble(source[i].SOC) - Convert.ToDouble(target[i].SOC));
                    isEqual &= res == 0;
                }
                // Only neighbouring rows are compared. That is enough because the duplicate result
                // is used only after the order check passes, and equal values are then adjacent.
                for (int i = 1; i < source.Count; i++)
                {
                    isDuplicates |= Convert.ToDouble(source[i - 1].SOC) ==
                                    Convert.ToDouble(source[i].SOC);
                }

                // The checks run in a fixed order and only the first failure is reported: at most
                // 100 rows, first SOC exactly 0, last SOC exactly 100, ascending order, then no
                // repeated SOC. An empty table fails the second check, which also keeps the
                // last-row lookup from running on an empty collection.
                if (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count() <= 100)
                {
                    if (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count > 0 && SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection[0].SOC == 0)
                    {
                        if (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection[source.Count - 1].SOC == 100)
                        {
                            if (isEqual)
                            {
                                if (!isDuplicates)
                                {
                                    // The size is sent first, then the SOC, OCV and resistance
                                    // lists, then the save command. The size sent is the row
                                    // count, not the BatSimTableSize field.
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimTableSize,
                                               SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count.ToString(CultureInfo.InvariantCulture));
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimTableSOCPoints,
                                                 SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + sb.ToString().Trim());
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimTableOCVPoints,
                                                  SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + sbocv.ToString().Trim());
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimTableResistancePoints,
                                                   SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + sbxs.ToString().Trim());
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSave,
                                                       SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                                }
                                else
                                {
                                    RadWindow.Alert(new DialogParameters
                                    {
                                        Content = "SOC values cannot be same ",
                                        Owner = Application.Current.MainWindow
                                    });
                                }
                            }
                            else
                            {
                                RadWindow.Alert(new DialogParameters
                                {
                                    Content = "SOC values should be in ascending order ",
                                    Owner = Application.Current.MainWindow
                                });
                            }
                        }
                        else
                        {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = "SOC values must have 100",
                                Owner = Application.Current.MainWindow
                            });
                        }
                    }
                    else
                    {
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = "SOc should start with 0",
                            Owner = Application.Current.MainWindow
                        });
                    }

                }
                else
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "Battery Table Points are limited to 100",
                        Owner = Application.Current.MainWindow
                    });
                }
            }
            else
            {
                // Non-table modes send only the save command, with no checks.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSave,
                                                       SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

            }
        }

        /// <summary>
        /// Asks for confirmation only when a profile name is set. The dialog is shown on the
        /// dispatcher at Send priority, and the deletion itself happens in the close handler.
        /// </summary>
        void OnDeleteProfileCommand()
        {
            try
            {

                if (SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DialogParameters dParams = new DialogParameters();
                        dParams.Content = "Do you really want to delete selected battery profile";
                        dParams.OkButtonContent = "Yes";
                        dParams.CancelButtonContent = "No";
                        dParams.Closed = OnDeleteProfileConfirmationWindowClosed;
                        dParams.Owner = Application.Current.MainWindow;
                        RadWindow.Confirm(dParams);
                    }, DispatcherPriority.Send);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, ex.Message);
            }
        }
        /// <summary>
        /// On confirmation, sends the delete command with the profile name, then rereads the model,
        /// catalogue and selection on the calling thread. Errors are logged, not shown.
        /// </summary>
        private void OnDeleteProfileConfirmationWindowClosed(object? sender, WindowClosedEventArgs? e)
        {
            try
            {
                if (e.DialogResult == true)
                {
                    // Demo devices take the name without quotes; other devices get it in double
                    // quotes.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileDelete,
                         SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name);
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileDelete,
                          SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name + "\"");
                    }
                    ReadBatterySimData();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, ex.Message);
            }
        }
        void OnDeleteAllProfileCommand()
        {
            RadWindow.Alert("DeleteAll");
            // The delete-all command carries no argument. The reread that follows rebuilds the
            // catalogue and the selection from the device's replies.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileDeleteAll,
             SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

            ReadBatterySimData();
        }
        /// <summary>
        /// Creates a profile on a pool thread under the loading indicator. Dialogs are marshalled
        /// to the dispatcher. The loading state is cleared at the end on every path.
        /// </summary>
        void OnCreateNewProfileCommand()
        {
            try
            {
                Task.Run(() => {
                    try
                    {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                    // At most 15 catalogue entries are allowed. At 15 or more the user is asked to
                    // delete one, and nothing is sent.
                    if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Count() >= 15)
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = "Curve List exceed the limit, Please delete a Profile to add further.",
                                Owner = Application.Current.MainWindow
                            });
                        });
                    }
                    else if (!string.IsNullOrEmpty(SelectedDevice.Module.BatterySimDeviceModel.NewProfileText))
                    {
                        // A name containing any character outside the pattern's class is rejected
                        // with an alert before anything is sent.
                        Regex regex = new Regex(@"[^a-zA-Z0-9\\s]");
                        if (regex.IsMatch(SelectedDevice.Module.BatterySimDeviceModel.NewProfileText.ToString()))
                        {
                            Application.Current.Dispatcher.Invoke(()=> {
                                RadWindow.Alert(new DialogParameters
                                {
                                    Content = "Special Characters and Space are not allowed ",
                                    Owner = Application.Current.MainWindow
                                });
                            });
                        }
                        else
                        {
                            // Demo devices get the name without quotes and no save command. Other
                            // devices get it in quotes followed by a save. If the name is NONE in
                            // any letter case, nothing is written, but the catalogue is still
                            // reread.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileAdd,
                                    SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.NewProfileText.Trim());

                            }
                            else
                            {
                                if (SelectedDevice.Module.BatterySimDeviceModel.NewProfileText.ToUpper() != "NONE")
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileAdd,
                                 SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatterySimDeviceModel.NewProfileText.Trim() + "\"");
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSave,
                                    SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                                }
                            }

                            // The catalogue is reread after the add. Each clear and each add is
                            // marshalled to the dispatcher because this code runs on a pool
                            // thread.
                            var profileNames = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfilecatalogue);
                            if (SelectedDevice.IsDemoDevice)
                            {
                                var names = profileNames.Split(',');
                                if (names.Length != 0)
                                {
                                    Application.Current.Dispatcher.Invoke(()=>
                                    {

                                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Clear();
                                    });
                                    foreach (var profile in names)
                                    {
                                        if (!string.IsNullOrEmpty(profile))
                                        {
                                            Application.Current.Dispatcher.Invoke(()=> {
                                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Add(profile.Trim());
                                            });
                                        }
                                    }
                                    // For demo devices the new name is also appended after the
                                    // device's list. It is then selected by a case-insensitive
                                    // match on the trimmed name, and the input text is cleared.
                                    Application.Current.Dispatcher.Invoke(()=> {
                                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Add(SelectedDevice.Module.BatterySimDeviceModel.NewProfileText.Trim());

                                    });

                                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant() == SelectedDevice.Module.BatterySimDeviceModel.NewProfileText.Trim().ToLowerInvariant());
                                    SelectedDevice.Module.BatterySimDeviceModel.NewProfileText = string.Empty;
                                }
                            }
                            else
                            {
                                var names = profileNames.Split(',');
                                if (names.Length != 0)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Clear();
                                    });
                                    foreach (var profile in names)
                                    {
                                        if (!string.IsNullOrEmpty(profile))
                                        {
                                            Application.Current.Dispatcher.Invoke(()=> {
                                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Add(profile.Trim());
                                            });
                                        }
                                    }
                                    // For other devices the selection comes from the device, not
                                    // from the new name. Settings are read only when that reply
                                    // matches a catalogue entry. The assignment is made under
                                    // IsJustRead so the selection handler does not write it back.
                                    var profName = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant().Trim() == profName.ToLowerInvariant().Trim());

                                    if (SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != null)
                                    {
                                        SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                                        BatterySimModeReadSettings();
                                    }
                                    SelectedDevice.Module.BatterySimDeviceModel.NewProfileText = string.Empty;
                                }
                                // The input text is cleared on this path whether or not a profile
                                // was added.
                                SelectedDevice.Module.BatterySimDeviceModel.NewProfileText = string.Empty;
                            }

                           
                        }
                     }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = " Battery Profile Name cannot be empty.",
                                Owner = Application.Current.MainWindow
                            });
                        });
                    }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                    }
                    finally
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            }
            catch (Exception ex)
            {

                // Only a failure to start the task reaches this handler; errors inside the task
                // are logged by the inner catch.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        /// <summary>
        /// Writes the current rows to a CSV named after the selected profile, in the device's
        /// folder, which is created if needed. An existing file is deleted first, so the
        /// append-mode write starts from an empty file. A profile P1 on serial 123 goes to
        /// Resources, BatSim, 123, P1.csv, combined under the current directory.
        /// </summary>
        void OnSaveTable()
        {
            try
            {
                BatSimpath = Path.Combine(BatSimDirectory, SelectedDevice.DeviceInfo.SerialNo);

                if (!Directory.Exists(BatSimpath))
                {
                    Directory.CreateDirectory(BatSimpath);
                }
                string FileName = Path.Combine(BatSimpath, SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name + ".csv");

                if (!File.Exists(FileName))
                {
                    WriteUDCurveDataToTextFileNew(FileName, true);
                }
                else
                {
                    File.Delete(FileName);
                    WriteUDCurveDataToTextFileNew(FileName, true);
                }
            }
            catch (Exception ex)
            {
                // Failures are recognised by their message text. An access-denied message also
                // shows an alert, and every failure is logged.
                if (ex.Message.ToLower().Contains("is denied".ToLower()))
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "Access to the path is Denied." + Environment.NewLine + "Cannot Write file to the folder",
                        Owner = Application.Current.MainWindow
                    });
                }
                Logger.Log(Logger.LogSeverity.Info,ex.Message);
            }
        }
        /// <summary>
        /// Writes one "SOC,OCV,resistance" line per row, using default number formatting in the
        /// invariant culture. The writer runs on the dispatcher because the rows are bound to the
        /// grid.
        /// </summary>
        public void WriteUDCurveDataToTextFileNew(string FileName, bool bAppend)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {

                    // Opened with the given append flag, so existing content is kept when the flag
                    // is true. The writer is closed after the last row.
                    StreamWriter writer = new StreamWriter(FileName, bAppend);
                    StringBuilder toWrite = new StringBuilder();

                    foreach (BatSimGraphParams curve in SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection)
                    {
                        toWrite.Append(curve.SOC.ToString(CultureInfo.InvariantCulture));
                        toWrite.Append(",");
                        toWrite.Append(curve.OCV.ToString(CultureInfo.InvariantCulture));
                        toWrite.Append(",");
                        toWrite.Append(curve.SeriesResistance.ToString(CultureInfo.InvariantCulture));
                        writer.WriteLine(toWrite.ToString());
                        toWrite.Clear();
                    }
                    writer.Close();
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, ex.Message);
            }
        }
        /// <summary>
        /// Lets the user pick a CSV file from the device's folder, which is created if missing, and
        /// replaces the grid with the file's rows. Each line needs at least three comma-separated
        /// numbers in the invariant culture: SOC, OCV and resistance. Extra fields are ignored, and
        /// Index counts lines from 1. Nothing is sent to the device.
        /// </summary>
        private void getTablePoints()
        {
            try
            {
                BatSimpath = Path.Combine(BatSimDirectory, SelectedDevice.DeviceInfo.SerialNo);

                OpenFileDialog selectDialog = new OpenFileDialog();
                string currDir = Path.Combine(System.Environment.CurrentDirectory, BatSimpath);
                if (!Directory.Exists( currDir))
                {
                    Directory.CreateDirectory( currDir);
                }
                selectDialog.InitialDirectory =  currDir;
                // The dialog's result is not checked. A cancelled dialog leaves FileName empty, so
                // nothing is loaded.
                selectDialog.ShowDialog();
                if (!string.IsNullOrEmpty(selectDialog.FileName))
                {
                    var str = File.ReadAllLines(selectDialog.FileName);
                    var read = new string[] { };
                    // The bound collection is cleared before parsing. If a line then fails, the
                    // grid stays empty and the new collection is never assigned.
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                    ObservableCollectionEx<BatSimGraphParams> batSimGraphParams = new ObservableCollectionEx<BatSimGraphParams>();
                    int index = 1;
                    foreach (var data in str)
                    {

                        // A line with one or two fields throws an index error and falls through to
                        // the generic alert. A field that is not a number throws a format error.
                        read = data.Split(",");


                        batSimGraphParams.Add(new BatSimGraphParams
                        {
                            SOC = Convert.ToDouble(read[0], CultureInfo.InvariantCulture),
                            OCV = Convert.ToDouble(read[1], CultureInfo.InvariantCulture),
                            SeriesResistance = Convert.ToDouble(read[2], CultureInfo.InvariantCulture),
                            Index = index
                        }); 
                        index++;
                    }

                    // The parsed rows replace the collection instance instead of being added to
                    // the cleared one.
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection = batSimGraphParams;
                }
            }
            catch (Exception ex)
            {
                // Errors are told apart by message text: a file in use, a number that failed to
                // parse, and everything else each get their own alert.
                if(ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process",
                        Owner = Application.Current.MainWindow
                    });
                }
                else if(ex.Message.ToLower().Contains("Input string was not in a correct format".ToLower()))
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "Invalid File Data",
                        Owner = Application.Current.MainWindow
                    });
                }
                else
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "File Read Error",
                        Owner = Application.Current.MainWindow
                    });
                }
            }
        }
    }
}

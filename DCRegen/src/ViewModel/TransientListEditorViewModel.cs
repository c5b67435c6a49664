using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using DeviceCommunication.Logging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// View model for the transient list editor of one device. The list is a table of steps
    /// (voltage, current, their slews, dwell and trigger out), sent to the unit as one list per
    /// column, with the trigger-in source and step and the repeat count. The unit's named lists
    /// form the catalogue in TransientModel.AvailableList. While the editor is shown, the list
    /// state and the measurements are polled once a second. For demo devices the simulated list
    /// state is written here, so the same polling shows a run.
    /// </summary>
    public class TransientListEditorViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// One step of the list.
        /// </summary>
        public class TransientListPoint : ObservableObject
        {
            private double _voltage;
            public double Voltage { get => _voltage; set => SetProperty(ref _voltage, value); }
            private double _voltageSlew;
            public double VoltageSlew { get => _voltageSlew; set => SetProperty(ref _voltageSlew, value); }
            private double _current;
            public double Current { get => _current; set => SetProperty(ref _current, value); }
            private double _currentSlew;
            public double CurrentSlew { get => _currentSlew; set => SetProperty(ref _currentSlew, value); }
            private double _dwell;
            public double Dwell { get => _dwell; set => SetProperty(ref _dwell, value); }
            private bool _triggerOut;
            public bool TriggerOut { get => _triggerOut; set => SetProperty(ref _triggerOut, value); }
        }

        public ObservableCollection<TransientListPoint> TransientPoints { get; set; }

        private TransientListPoint _selectedPoint;
        public TransientListPoint SelectedPoint
        {
            get { return _selectedPoint; }
            set
            {
                _selectedPoint = value;
                RaisePropertyChanged("SelectedPoint");
            }
        }

        private string _newListName;
        public string NewListName
        {
            get { return _newListName; }
            set
            {
                _newListName = value;
                RaisePropertyChanged("NewListName");
            }
        }

        private int _listCount;
        /// <summary>
        /// How many times the whole list runs.
        /// </summary>
        public int ListCount
        {
            get { return _listCount; }
            set
            {
                _listCount = value;
                RaisePropertyChanged("ListCount");
            }
        }

        public RelayCommand CreateListCommand { get; set; }
        public RelayCommand LoadListCommand { get; set; }
        public RelayCommand DeleteListCommand { get; set; }
        public RelayCommand AddPointCommand { get; set; }
        public RelayCommand DeletePointCommand { get; set; }
        public RelayCommand SendListCommand { get; set; }
        public RelayCommand RunListCommand { get; set; }
        public RelayCommand TriggerListCommand { get; set; }
        public RelayCommand AbortListCommand { get; set; }

        private TransientModel Transient => SelectedDevice.Module.TransientModel;
        readonly ReadValue ReadValue = new ReadValue();
        private readonly BackgroundWorker readSettingsworker = new BackgroundWorker();
        /// <summary>
        /// Demo only: the time the simulated list has been running.
        /// </summary>
        private readonly Stopwatch DemoRunStopWatch = new Stopwatch();

        public TransientListEditorViewModel(DeviceModel Device, TransientListEditor view)
        {
            SelectedDevice = Device;
            TransientPoints = new ObservableCollection<TransientListPoint>();
            ListCount = 1;

            readSettingsworker.DoWork += ReadSettingsworker_DoWork;
            readSettingsworker.RunWorkerCompleted += ReadSettingsworker_RunWorkerCompleted;

            // The state is polled once a second while the editor is shown.
            Transient.Transientimer.Interval = new TimeSpan(0, 0, 1);
            Transient.Transientimer.Tick += Transientimer_Tick;

            CreateListCommand = new RelayCommand(() => OnCreateList());
            LoadListCommand = new RelayCommand(() => OnLoadList());
            DeleteListCommand = new RelayCommand(() => OnDeleteList());
            AddPointCommand = new RelayCommand(() => OnAddPoint());
            DeletePointCommand = new RelayCommand(() => OnDeletePoint());
            SendListCommand = new RelayCommand(() => OnSendList());
            RunListCommand = new RelayCommand(() => OnRunList());
            TriggerListCommand = new RelayCommand(() => OnTriggerList());
            AbortListCommand = new RelayCommand(() => OnAbortList());
        }

        #region Read settings
        /// <summary>
        /// Reads the catalogue, the selected list and its settings off the UI thread. A request
        /// made while a read is running is dropped.
        /// </summary>
        public void ReadSettings()
        {
            if (!readSettingsworker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                readSettingsworker.RunWorkerAsync();
            }
        }

        private void ReadSettingsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string catalogue = ReadValue.ReadString(SelectedDevice, CommandNames.ListCatalogue);
                string selectedList = ReadValue.ReadString(SelectedDevice, CommandNames.ListSelect);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Transient.AvailableList.Clear();
                    foreach (string item in catalogue.Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            Transient.AvailableList.Add(item.Trim().Trim('"'));
                        }
                    }
                    Transient.SelectedList.Name = Transient.AvailableList.FirstOrDefault(x => x.ToLowerInvariant() == selectedList.Trim().Trim('"').ToLowerInvariant());
                });
                ReadListSettings();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Reading Transient List Settings - " + ex.Message);
            }
        }

        /// <summary>
        /// Always clears the loading indicator and starts the state polling.
        /// </summary>
        private void ReadSettingsworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
            if (!Transient.Transientimer.IsEnabled)
            {
                Transient.Transientimer.Start();
            }
        }

        /// <summary>
        /// Reads the selected list's trigger settings, count and steps. The replies are applied on
        /// the UI thread with the IsJustRead flags raised, so the selection handlers do not send
        /// them back.
        /// </summary>
        private void ReadListSettings()
        {
            string trigType = ReadValue.ReadString(SelectedDevice, CommandNames.ListTriggerType);
            string trigStep = ReadValue.ReadString(SelectedDevice, CommandNames.ListStep);
            int count = (int)ReadValue.ReadDouble(SelectedDevice, CommandNames.ListCount);
            int points = (int)ReadValue.ReadDouble(SelectedDevice, CommandNames.ListPointsCount);
            string[] voltages = new string[0], voltageSlews = new string[0], currents = new string[0], currentSlews = new string[0], dwells = new string[0], triggers = new string[0];
            if (points > 0)
            {
                voltages = ReadValue.ReadString(SelectedDevice, CommandNames.ListVoltage).Split(',');
                voltageSlews = ReadValue.ReadString(SelectedDevice, CommandNames.ListVoltageSlew).Split(',');
                currents = ReadValue.ReadString(SelectedDevice, CommandNames.ListCurrent).Split(',');
                currentSlews = ReadValue.ReadString(SelectedDevice, CommandNames.ListCurrentSlew).Split(',');
                dwells = ReadValue.ReadString(SelectedDevice, CommandNames.ListDwell).Split(',');
                triggers = ReadValue.ReadString(SelectedDevice, CommandNames.ListTrigger).Split(',');
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateTrigIn(trigType);
                UpdateTrigInStep(trigStep);
                ListCount = count;
                TransientPoints.Clear();
                for (int i = 0; i < points; i++)
                {
                    TransientPoints.Add(new TransientListPoint
                    {
                        Voltage = ValueAt(voltages, i),
                        VoltageSlew = ValueAt(voltageSlews, i),
                        Current = ValueAt(currents, i),
                        CurrentSlew = ValueAt(currentSlews, i),
                        Dwell = ValueAt(dwells, i),
                        TriggerOut = ValueAt(triggers, i) != 0
                    });
                }
            });
        }

        /// <summary>
        /// A missing or unreadable entry counts as 0.
        /// </summary>
        private static double ValueAt(string[] values, int index)
        {
            double value = 0;
            if (index < values.Length)
            {
                double.TryParse(values[index].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            }
            return value;
        }

        /// <summary>
        /// The reply is matched against the option names ignoring case; an unknown reply keeps the
        /// present selection.
        /// </summary>
        private void UpdateTrigIn(string response)
        {
            var trigger = Transient.TransientTrigInTypes.FirstOrDefault(x => x.Name.ToUpperInvariant() == response.Trim().ToUpperInvariant());
            if (trigger != null)
            {
                trigger.IsJustRead = true;
                Transient.TrigInSelected = trigger;
                trigger.IsJustRead = false;
            }
        }

        private void UpdateTrigInStep(string response)
        {
            var step = Transient.TrigInStepOptions.FirstOrDefault(x => x.Name.ToUpperInvariant() == response.Trim().ToUpperInvariant());
            if (step != null)
            {
                step.IsJustRead = true;
                Transient.TrigInStepSelected = step;
                step.IsJustRead = false;
            }
        }

        /// <summary>
        /// Stops the polling when the editor leaves the screen.
        /// </summary>
        public void UnLoaded()
        {
            Transient.Transientimer.Stop();
        }
        #endregion

        #region Trigger settings
        /// <summary>
        /// Sends the trigger-in source the operator picked and shows what the unit took.
        /// </summary>
        public void TrigSourceOptionsChanged()
        {
            if (Transient.TrigInSelected == null || Transient.TrigInSelected.IsJustRead)
                return;
            try
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ListTriggerType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + Transient.TrigInSelected.Name.ToUpperInvariant());
                UpdateTrigIn(ReadValue.ReadString(SelectedDevice, CommandNames.ListTriggerType));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Trigger In Source Changed - " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the trigger-in step (AUTO runs every step on one trigger, ONCE needs a trigger per
        /// step) and shows what the unit took.
        /// </summary>
        public void TrigInStepOptionsChanged()
        {
            if (Transient.TrigInStepSelected == null || Transient.TrigInStepSelected.IsJustRead)
                return;
            try
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ListStep, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + Transient.TrigInStepSelected.Name.ToUpperInvariant());
                UpdateTrigInStep(ReadValue.ReadString(SelectedDevice, CommandNames.ListStep));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Trigger In Step Changed - " + ex.Message);
            }
        }
        #endregion

        #region List catalogue
        /// <summary>
        /// Adds a named list to the unit and selects it; the step table starts empty.
        /// </summary>
        private void OnCreateList()
        {
            if (string.IsNullOrWhiteSpace(NewListName))
            {
                RadWindow.Alert(new DialogParameters { Content = "List Name Cannot be Empty", Owner = Application.Current.MainWindow });
                return;
            }
            try
            {
                string name = NewListName.Trim();
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ListAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + name);
                // The demo device keeps no catalogue of its own, so the name is added here.
                if (SelectedDevice.IsDemoDevice)
                {
                    if (!Transient.AvailableList.Contains(name))
                        Transient.AvailableList.Add(name);
                }
                else
                {
                    ReadCatalogue();
                }
                Transient.SelectedList.Name = name;
                TransientPoints.Clear();
                NewListName = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Creating List - " + ex.Message);
            }
        }

        /// <summary>
        /// Selects the chosen list on the unit and reads its settings and steps.
        /// </summary>
        private void OnLoadList()
        {
            if (string.IsNullOrEmpty(Transient.SelectedList.Name))
                return;
            try
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ListSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + Transient.SelectedList.Name);
                ReadListSettings();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Loading List - " + ex.Message);
            }
        }

        private void OnDeleteList()
        {
            if (string.IsNullOrEmpty(Transient.SelectedList.Name))
                return;
            try
            {
                string name = Transient.SelectedList.Name;
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ListDelete, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + name);
                if (SelectedDevice.IsDemoDevice)
                {
                    Transient.AvailableList.Remove(name);
                }
                else
                {
                    ReadCatalogue();
                }
                Transient.SelectedList.Name = null;
                TransientPoints.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Deleting List - " + ex.Message);
            }
        }

        private void ReadCatalogue()
        {
            string catalogue = ReadValue.ReadString(SelectedDevice, CommandNames.ListCatalogue);
            Transient.AvailableList.Clear();
            foreach (string item in catalogue.Split(','))
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    Transient.AvailableList.Add(item.Trim().Trim('"'));
                }
            }
        }
        #endregion

        #region Steps
        /// <summary>
        /// A new step goes below the selected one, or at the end, and starts as a copy of the step
        /// before it.
        /// </summary>
        private void OnAddPoint()
        {
            int index = SelectedPoint != null ? TransientPoints.IndexOf(SelectedPoint) + 1 : TransientPoints.Count;
            TransientListPoint previous = index > 0 ? TransientPoints[index - 1] : null;
            var point = new TransientListPoint
            {
                Voltage = previous?.Voltage ?? 0,
                VoltageSlew = previous?.VoltageSlew ?? 0,
                Current = previous?.Current ?? 0,
                CurrentSlew = previous?.CurrentSlew ?? 0,
                Dwell = previous?.Dwell ?? 1,
                TriggerOut = previous?.TriggerOut ?? false
            };
            TransientPoints.Insert(index, point);
            SelectedPoint = point;
        }

        private void OnDeletePoint()
        {
            if (SelectedPoint != null)
            {
                TransientPoints.Remove(SelectedPoint);
            }
        }

        /// <summary>
        /// Sends the step table, one comma list per column, with the trigger settings and count,
        /// and saves the list on the unit. With trigger out on all data points every step raises
        /// trigger out; otherwise only the ticked steps do.
        /// </summary>
        private void OnSendList()
        {
            if (TransientPoints.Count == 0)
            {
                RadWindow.Alert(new DialogParameters { Content = "Add at least one step to the list", Owner = Application.Current.MainWindow });
                return;
            }
            try
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                if (!string.IsNullOrEmpty(Transient.SelectedList.Name))
                {
                    WriteList(CommandNames.ListSelect, Transient.SelectedList.Name);
                }
                WriteList(CommandNames.ListVoltage, string.Join(",", TransientPoints.Select(x => x.Voltage.ToString(CultureInfo.InvariantCulture))));
                WriteList(CommandNames.ListVoltageSlew, string.Join(",", TransientPoints.Select(x => x.VoltageSlew.ToString(CultureInfo.InvariantCulture))));
                WriteList(CommandNames.ListCurrent, string.Join(",", TransientPoints.Select(x => x.Current.ToString(CultureInfo.InvariantCulture))));
                WriteList(CommandNames.ListCurrentSlew, string.Join(",", TransientPoints.Select(x => x.CurrentSlew.ToString(CultureInfo.InvariantCulture))));
                WriteList(CommandNames.ListDwell, string.Join(",", TransientPoints.Select(x => x.Dwell.ToString(CultureInfo.InvariantCulture))));
                bool allPoints = Transient.TriggerOutOption.ModeEnum == TrigOutOptionsEnum.OnAllDataPoints;
                WriteList(CommandNames.ListTrigger, string.Join(",", TransientPoints.Select(x => (allPoints || x.TriggerOut) ? "1" : "0")));
                WriteList(CommandNames.ListCount, ListCount.ToString(CultureInfo.InvariantCulture));
                WriteList(CommandNames.ListStep, Transient.TrigInStepSelected.Name.ToUpperInvariant());
                WriteList(CommandNames.ListTriggerType, Transient.TrigInSelected.Name.ToUpperInvariant());
                // The demo device does not count the steps itself, so the count read back with the
                // list is stored here.
                if (SelectedDevice.IsDemoDevice)
                {
                    WriteList(CommandNames.ListPointsCount, TransientPoints.Count.ToString(CultureInfo.InvariantCulture));
                }
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ListSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Sending List - " + ex.Message);
            }
            finally
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
            }
        }

        private void WriteList(CommandNames command, string argument)
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + argument);
        }
        #endregion

        #region Run
        /// <summary>
        /// Starts the list sent last. With an immediate trigger it runs at once; otherwise it waits
        /// for the software or hardware trigger.
        /// </summary>
        private void OnRunList()
        {
            try
            {
                WriteList(CommandNames.ListState, "RUN");
                if (SelectedDevice.IsDemoDevice)
                {
                    SetDemoState(Transient.TrigInSelected.ModeEnum == TransientTrigInTypeEnum.Immediate ? "RUNNING" : "WAITING FOR TRIGGER");
                    DemoRunStopWatch.Restart();
                }
                Transient.IsTransientRunning = true;
                if (!Transient.Transientimer.IsEnabled)
                {
                    Transient.Transientimer.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Running List - " + ex.Message);
            }
        }

        /// <summary>
        /// The software trigger for a list waiting on it.
        /// </summary>
        private void OnTriggerList()
        {
            try
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.StartListSwTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                if (SelectedDevice.IsDemoDevice && Transient.TrigInSelected.ModeEnum == TransientTrigInTypeEnum.Software)
                {
                    SetDemoState("RUNNING");
                    DemoRunStopWatch.Restart();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Triggering List - " + ex.Message);
            }
        }

        private void OnAbortList()
        {
            try
            {
                WriteList(CommandNames.ListState, "STOP");
                if (SelectedDevice.IsDemoDevice)
                {
                    SetDemoState("ABORTED");
                    DemoRunStopWatch.Stop();
                }
                Transient.IsTransientRunning = false;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Aborting List - " + ex.Message);
            }
        }

        /// <summary>
        /// Polls the list state and the measurements. A state that is initialising, waiting for
        /// a trigger or running counts as running; any other ends the run.
        /// </summary>
        private void Transientimer_Tick(object sender, EventArgs e)
        {
            try
            {
                Transient.MeasVolt = SelectedDevice.Module.Volt.Measurement;
                Transient.MeasCurr = SelectedDevice.Module.Curr.Measurement;

                string state = ReadValue.ReadString(SelectedDevice, CommandNames.ListState);
                // Demo only: the simulated list completes once every step has dwelt its time, for
                // each repeat.
                if (SelectedDevice.IsDemoDevice && state.ToUpperInvariant().Contains("RUNNING") &&
                    DemoRunStopWatch.Elapsed.TotalSeconds >= TransientPoints.Sum(x => x.Dwell) * Math.Max(ListCount, 1))
                {
                    SetDemoState("COMPLETE");
                    DemoRunStopWatch.Stop();
                    state = "COMPLETE";
                }
                Transient.TransientStatus = state;
                string upperState = state.ToUpperInvariant();
                Transient.IsTransientRunning = upperState.Contains("RUNNING") || upperState.Contains("WAITING") || upperState.Contains("INITIALIZING");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        private void SetDemoState(string state)
        {
            foreach (var item in SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.ListState.ToString()))
            {
                item.Value = state;
            }
        }
        #endregion
    }
}

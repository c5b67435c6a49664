/*
 * Drives the ramp screen for one device. It reads voltage and current ramp settings from the
 * instrument on a background worker, writes them back with init, start and abort commands, and
 * polls the ramp state once a second to keep status text, progress and button enablement in step.
 * ReadSettings runs ReadRampSettings off the UI thread; that method decides whether ramping
 * applies and, if so, loads the settings and starts the timer for the active programming type. The
 * two tick handlers parse the state reply and, for demo devices, also advance the simulated state
 * and source readback. One stopwatch, shared by both ramps, measures the seconds since init or
 * start and feeds both the elapsed-time display and the simulation.
 */
#region Using Directives
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication.Exceptions;
using DeviceCommunication.Logging;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Telerik.Windows.Controls;
#endregion
namespace DCRegen.ViewModel
{
    /// <summary>
    /// Holds one set of Init, Start and Abort flags for each ramp kind, plus status, progress and
    /// setpoint values. The tick handlers are the main writers of these, while the command handlers
    /// send commands to the instrument and adjust the flags for the immediate response.
    /// </summary>
    internal class RampViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        /// <summary>
        /// Every handler works through SelectedDevice.Module and its VoltRamp and CurrRamp objects.
        /// The constructor dereferences it immediately, so it must be non-null when the view model
        /// is built.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice"); // Explicit RaisePropertyChanged for notification
            }
        }
        /// <summary>
        /// Shared by both ramps; its whole elapsed seconds become RampEngaged on each tick. It is
        /// reset when initialization begins and started after a successful init. It is reset again
        /// while the ramp waits for a trigger and restarted when the ramp is started, so the same
        /// clock times the init phase and then the run.
        /// </summary>
        private Stopwatch RampStopWatch { get; set; }
        /// <summary>
        /// Query helper used for every readback in this class. Its string replies are parsed
        /// locally, so a reply in an unexpected shape surfaces as an exception in the caller's
        /// catch block.
        /// </summary>
        readonly ReadValue ReadValue = new ReadValue();
        /// <summary>
        /// Runs ReadRampSettings away from the UI thread; the IsBusy check in ReadSettings keeps a
        /// second load from starting while one is in progress.
        /// </summary>
        private BackgroundWorker readResettingsworker = new BackgroundWorker();
        private bool _isLoading;
        /// <summary>
        /// Set false after an abort and after a successful init; the busy indicator during the
        /// settings read is signalled through IsLoadingMessageItem rather than this property.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private bool _currInitEnabled;
        /// <summary>
        /// Enable flags for the current ramp's Init, Start and Abort buttons. The tick maps device
        /// states to them: IDLE, COMPLETE and ABORTED enable only Init, and INITIALIZING and
        /// RUNNING enable only Abort. WAITING FOR TRIGGER enables Abort, and also Start when the
        /// trigger is Software.
        /// </summary>
        public bool CurrInitEnabled
        {
            get => _currInitEnabled;
            set
            {
                _currInitEnabled = value;
                OnPropertyChanged("CurrInitEnabled");
            }
        }
        private bool _currStartEnabled;
        public bool CurrStartEnabled
        {
            get => _currStartEnabled;
            set
            {
                _currStartEnabled = value;
                OnPropertyChanged("CurrStartEnabled");
            }
        }
        private bool _currAbortEnabled;
        public bool CurrAbortEnabled
        {
            get => _currAbortEnabled;
            set
            {
                _currAbortEnabled = value;
                RaisePropertyChanged("CurrAbortEnabled");
            }
        }
        private bool _voltInitEnabled;
        /// <summary>
        /// Same mapping as the current-ramp flags, driven by VoltRampTimer_Tick. ReadRampSettings
        /// also enables Init alone when the first state read does not equal RUNNING.
        /// </summary>
        public bool VoltInitEnabled
        {
            get => _voltInitEnabled;
            set
            {
                _voltInitEnabled = value;
                OnPropertyChanged("VoltInitEnabled");
            }
        }
        private bool _voltStartEnabled;
        public bool VoltStartEnabled
        {
            get => _voltStartEnabled;
            set
            {
                _voltStartEnabled = value;
                OnPropertyChanged("VoltStartEnabled");
            }
        }
        private bool _voltAbortEnabled;
        public bool VoltAbortEnabled
        {
            get => _voltAbortEnabled;
            set
            {
                _voltAbortEnabled = value;
                RaisePropertyChanged("VoltAbortEnabled");
            }
        }
        private bool _isVoltRampInitilazied;
        /// <summary>
        /// Set to true when voltage-ramp initialization begins. It is set back to false once the
        /// init command succeeds, when the ramp completes or aborts, when an abort is sent, or when
        /// the confirmation dialog closes with no result.
        /// </summary>
        public bool IsVoltRampInitilazied
        {
            get => _isVoltRampInitilazied;
            set
            {
                _isVoltRampInitilazied = value;
                RaisePropertyChanged("IsVoltRampInitilazied");
            }
        }
        private bool _IsCurrRampInitialized;
        /// <summary>
        /// Current-ramp counterpart of IsVoltRampInitilazied, with the same points where it is set
        /// and cleared.
        /// </summary>
        public bool IsCurrRampInitialized
        {
            get => _IsCurrRampInitialized;
            set
            {
                _IsCurrRampInitialized = value;
                RaisePropertyChanged("IsCurrRampInitialized");
            }
        }
        /// <summary>
        /// Each command wraps one private handler and has no CanExecute predicate, so the UI
        /// depends on the matching *Enabled property to block presses in the wrong ramp state.
        /// </summary>
        public RelayCommand StartVoltRampCommand { get; set; }
        public RelayCommand AbortVoltRampCommand { get; set; }
        public RelayCommand StartCurrRampCommand { get; set; }
        public RelayCommand AbortCurrRampCommand { get; set; }
        public RelayCommand InitializeCurrRampCommand { get; set; }
        public RelayCommand InitializeVoltRampCommand { get; set; }
        private string _CurrentRampStatus;
        /// <summary>
        /// Raw RampState reply for the current ramp, for example "RUNNING,40%", or a value the demo
        /// simulation substitutes. OnInitializeCurrRamp lowercases it to decide whether to abort
        /// first, so it needs to have been filled by ReadRampSettings or a tick before Init is
        /// pressed.
        /// </summary>
        public string CurrentRampStatus
        {
            get => _CurrentRampStatus;
            set
            {
                _CurrentRampStatus = value;
                RaisePropertyChanged("CurrentRampStatus");
            }
        }
        private string _VolageRampStatus;
        /// <summary>
        /// Voltage-ramp counterpart of CurrentRampStatus, read the same way by OnInitializeVoltRamp
        /// and OnAbortVoltRamp.
        /// </summary>
        public string VoltageRampStatus
        {
            get => _VolageRampStatus;
            set
            {
                _VolageRampStatus = value;
                RaisePropertyChanged("VoltageRampStatus");
            }
        }
        private double _voltRampSourVal;
        /// <summary>
        /// Programmed source voltage, captured after a successful init on a demo device. The
        /// simulated INITIALIZING phase moves the voltage readback from this value to
        /// VoltRamp.FromRamp and measures progress against it.
        /// </summary>
        public double VoltRampSourVal
        {
            get => _voltRampSourVal;
            set
            {
                _voltRampSourVal = value;
                RaisePropertyChanged("VoltRampSourVal");
            }
        }
        private double _currRampSourVal;
        /// <summary>
        /// Programmed source current, captured at init on a demo device; it is the starting point
        /// of the simulated initial slew toward CurrRamp.FromRamp.
        /// </summary>
        public double CurrRampSourVal
        {
            get => _currRampSourVal;
            set
            {
                _currRampSourVal = value;
                RaisePropertyChanged("CurrRampSourVal");
            }
        }
        private double _currRampInitDuration;
        public double CurrRampInitDuration
        {
            get => _currRampInitDuration;
            set
            {
                _currRampInitDuration = value;
                RaisePropertyChanged("CurrRampInitDuration");
            }
        }
        private double _CurrRampProgressVal;
        /// <summary>
        /// Progress percentage parsed from the latest real RampState reply. It is the number after
        /// the comma for RUNNING, INITIALIZING and ABORTED, 100 for COMPLETE, and 0 otherwise.
        /// </summary>
        public double CurrRampProgressVal
        {
            get => _CurrRampProgressVal;
            set
            {
                _CurrRampProgressVal = value;
                RaisePropertyChanged("CurrRampProgressVal");
            }
        }
        private double _VoltRampProgressVal;
        /// <summary>
        /// Voltage-ramp progress, following the same rules as CurrRampProgressVal.
        /// </summary>
        public double VoltRampProgressVal
        {
            get => _VoltRampProgressVal;
            set
            {
                _VoltRampProgressVal = value;
                RaisePropertyChanged("VoltRampProgressVal");
            }
        }
        private bool isScreenActive;
        /// <summary>
        /// Set when ReadRampSettings finds ramping applicable and cleared by UnloadRampSettings. A
        /// tick that sees COMPLETE or ABORTED stops its timer only while this is false, so an open
        /// screen keeps polling after a ramp ends.
        /// </summary>
        public bool IsRampScreenActive
        {
            get => isScreenActive;
            set
            {
                isScreenActive = value;
                OnPropertyChanged("IsRampScreenActive");
            }
        }
        private bool canInItRamp;
        /// <summary>
        /// Outcome of the output-on confirmation. It is set true directly when the output is
        /// already on, or by OnConfirmationWindowClosed on Yes. The Closed lambda added in the init
        /// handlers re-enters init only when it is true.
        /// </summary>
        public bool CanInItRamp
        {
            get => canInItRamp;
            set
            {
                canInItRamp = value;
                OnPropertyChanged("CanInItRamp");
            }
        }

        private string _applicableMessage;
        /// <summary>
        /// Reason text set by ReadRampSettings when it marks ramping as not applicable, naming
        /// either the external reference or the current regulation setting.
        /// </summary>
        public string ApplicableMessage
        {
            get => _applicableMessage;
            set
            {
                _applicableMessage = value;
                RaisePropertyChanged("ApplicableMessage");
            }
        }
        /// <summary>
        /// Wires the settings worker and puts the ramps and their flags into a stopped,
        /// uninitialized state. It then configures both ramp timers for one-second ticks and builds
        /// the commands. No timer is started and no device query is made here; ReadRampSettings
        /// starts the timer matching the programming type once ReadSettings runs.
        /// </summary>
        public RampViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;
            //work to read the settings for ramping
            readResettingsworker.DoWork += ReadResettingsworker_DoWork;
            readResettingsworker.RunWorkerCompleted += ReadResettingsworker_RunWorkerCompleted;
            //apply ramping settings
            SelectedDevice.Module.VoltRamp.IsRampRunning = false;
            SelectedDevice.Module.CurrRamp.IsRampRunning = false;

            // Only the current-ramp enable flags are set here; the voltage-ramp flags keep their
            // default false until ReadRampSettings or a tick sets them.
            CurrAbortEnabled = false;
            CurrInitEnabled = false;
            CurrStartEnabled = false;

            IsCurrRampInitialized = false;
            IsVoltRampInitilazied = false;

            //Ramp timers to periodically check the ramp state etc 
            SelectedDevice.Module.VoltRamp.RampTimer.Interval = new TimeSpan(0, 0, 1);
            SelectedDevice.Module.VoltRamp.RampTimer.Tick += VoltRampTimer_Tick;
            SelectedDevice.Module.CurrRamp.RampTimer.Interval = new TimeSpan(0, 0, 1);
            SelectedDevice.Module.CurrRamp.RampTimer.Tick += CurrRampTimer_Tick;
            RampStopWatch = new Stopwatch();
            StartVoltRampCommand = new RelayCommand(() => OnStartVoltRamp());
            AbortVoltRampCommand = new RelayCommand(() => OnAbortVoltRamp());
            StartCurrRampCommand = new RelayCommand(() => OnStartCurrRamp());
            AbortCurrRampCommand = new RelayCommand(() => OnAbortCurrRamp());
            InitializeCurrRampCommand = new RelayCommand(() => OnInitializeCurrRamp());
            InitializeVoltRampCommand = new RelayCommand(() => OnInitializeVoltRamp());
            // Defaults to applicable; ReadRampSettings overwrites it after checking the regulation
            // and external-reference modes.
            SelectedDevice.Module.RampApplicable = true;

        }
        /// <summary>
        /// Runs after ReadRampSettings returns, which also covers a load that ended in its catch
        /// block, and clears the global loading indicator raised by ReadSettings.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send<IsLoadingMessageItem>(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
            return;
        }

        /// <summary>
        /// Executes on a worker thread, so the property changes and timer Start calls that
        /// ReadRampSettings makes happen off the UI thread.
        /// </summary>
        private void ReadResettingsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadRampSettings();
        }

        /// <summary>
        /// Entry point for loading: it raises the loading indicator and runs ReadRampSettings on
        /// the worker. A call made while a load is still running does nothing and sends no message.
        /// </summary>
        public void ReadSettings()
        {
            if (!readResettingsworker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send<IsLoadingMessageItem>(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                readResettingsworker.RunWorkerAsync();
            }
            return;
        }
        public void UnloadRampSettings()
        {
            // Stops only the timer for the current programming type, then marks the screen
            // inactive. If an exception is thrown before that assignment, it is logged and
            // IsRampScreenActive keeps its previous value.
            try
            {
                if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
                {
                    SelectedDevice.Module.VoltRamp.RampTimer.Stop();
                }
                if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
                {
                    SelectedDevice.Module.CurrRamp.RampTimer.Stop();
                }
                IsRampScreenActive = false;

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
            return;
        }
        /// <summary>
        /// Decides whether ramping applies. If it does, this method loads slew, limit and ramp
        /// settings from the instrument unless a ramp is already running. It then starts the timer
        /// for the active programming type and reads RampState once so the buttons match the
        /// instrument. Any failure is logged and the rest of the load is skipped, leaving values
        /// assigned before it in place.
        /// </summary>
        public void ReadRampSettings()
        {

            try
            {
                // Ramping is blocked in the CPCV, CPCC, CRCV and CRCC regulation modes, and when
                // the active programming type uses an external reference. For example, CURRENT
                // programming with CurrExtRefMode Ext blocks it, while VOLTAGE programming with
                // only the current reference external does not.
                if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCV ||
                  SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCC ||
                  SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCV ||
                  SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCC ||
                  ((SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE &&
                  SelectedDevice.Module.ExtRef.VoltExtRefMode.ModeEnum == ExtRefModeEnum.Ext) ||
                  (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT &&
                  SelectedDevice.Module.ExtRef.CurrExtRefMode.ModeEnum == ExtRefModeEnum.Ext)))
                {
                    SelectedDevice.Module.RampApplicable = false;
                    // When both an external reference and a blocking regulation mode apply, the
                    // external-reference message is used. In this branch IsRampScreenActive is
                    // left unchanged and no timer is started.
                    if (((SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE &&
                        SelectedDevice.Module.ExtRef.VoltExtRefMode.ModeEnum == ExtRefModeEnum.Ext) ||
                        (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT &&
                        SelectedDevice.Module.ExtRef.CurrExtRefMode.ModeEnum == ExtRefModeEnum.Ext)))
                    {
                        ApplicableMessage = "Ramp is Not Applicable in External Reference Mode";
                    }
                    else
                    {
                        ApplicableMessage = "Ramp is Not Applicable in " + SelectedDevice.Module.RegMode.Name + " Regulation Setting";
                    }
                }
                else
                {
                    SelectedDevice.Module.RampApplicable = true;
                    IsRampScreenActive = true;
                    // While the module reports a ramp in progress, the stored settings are not
                    // re-read and the model keeps its current values. The timer start and state
                    // read below still run.
                    if (!SelectedDevice.Module.IsRampRunning)
                    {
                        // The slew type is queried for the active programming type; a type other
                        // than VOLTAGE or CURRENT keeps the voltage query.
                        CommandNames SlewTypeCommand = CommandNames.VoltSlewType;
                        if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
                        {
                            SlewTypeCommand = CommandNames.VoltSlewType;
                        }
                        else if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
                        {
                            SlewTypeCommand = CommandNames.CurrSlewType;
                        }
                        string slewType = ReadValue.ReadString(SelectedDevice, SlewTypeCommand);
                        // The outgoing SlewType object is marked as just read before it is
                        // replaced.
                        if (SelectedDevice.Module.SlewType != null)
                        {
                            SelectedDevice.Module.SlewType.IsJustRead = true;
                        }
                        // Each mode's enum name is compared in lower case with the reply, so
                        // letter case in the reply does not matter. With no match, SlewType
                        // becomes null.
                        SelectedDevice.Module.SlewType = SelectedDevice.Module.SlewTypes.FirstOrDefault(x =>
                                                         (x.ModeEnum.ToString()).ToLowerInvariant() == slewType.ToLowerInvariant());

                        //current slew
                        SelectedDevice.Module.CurrSlew.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrSlewRateMax);
                        SelectedDevice.Module.CurrSlew.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrSlewRateMin);
                        SelectedDevice.Module.CurrSlew.IsJustRead = true;
                        string currslew = ReadValue.ReadString(SelectedDevice, CommandNames.CurrSlew);
                        // The reply can carry several comma-separated fields, and only the first
                        // is used. It is parsed with the invariant culture so a decimal point
                        // reads the same under any locale; a reply of "0.5,2" gives 0.5. A
                        // non-numeric first field throws and ends the load.
                        SelectedDevice.Module.CurrSlew.Value = Convert.ToDouble(currslew.Split(",")[0], System.Globalization.CultureInfo.InvariantCulture);

                        //voltage slew
                        SelectedDevice.Module.VoltSlew.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltSlewRateMax);
                        SelectedDevice.Module.VoltSlew.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltSlewRateMin);
                        SelectedDevice.Module.VoltSlew.IsJustRead = true;
                        string voltslew = ReadValue.ReadString(SelectedDevice, CommandNames.VoltSlew);
                        // Parsed the same way as the current slew: first field only, invariant
                        // culture.
                        SelectedDevice.Module.VoltSlew.Value = Convert.ToDouble(voltslew.Split(",")[0], System.Globalization.CultureInfo.InvariantCulture);



                        //ramp limits
                        double limitValue;
                        // The limits cross over: the voltage ramp's high and low limits are the
                        // positive and negative current limits, and the current ramp's limits are
                        // the voltage high and low limits. SOURCE reads only the positive current
                        // limit, ELOAD only the negative, and None reads both.
                        // OnInitializeVoltRamp writes them back under the same conditions.
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE ||
                            SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.None)
                        {
                            limitValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentPositiveLimit);
                            SelectedDevice.Module.VoltRamp.HighLimitValue = limitValue;
                        }
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD ||
                            SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.None)
                        {
                            limitValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimit);
                            SelectedDevice.Module.VoltRamp.LowLimitValue = limitValue;
                        }
                        // The voltage limits for the current ramp are read in every operating
                        // mode.
                        limitValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim);
                        SelectedDevice.Module.CurrRamp.HighLimitValue = limitValue;
                        limitValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim);
                        SelectedDevice.Module.CurrRamp.LowLimitValue = limitValue;

                        //current ramp value from 0,10,5,0
                        string[] values;
                        // The reply layout is from,to,duration,trigger. "0,10,5,0" gives FromRamp
                        // 0, ToRamp 10 and Duration 5, and the last field "0" selects the Software
                        // trigger; any other last field selects Hardware. TryParse uses the
                        // current culture and yields 0 on failure. A reply with fewer than four
                        // fields throws on indexing and ends the load.
                        string voltagecurargs = ReadValue.ReadString(SelectedDevice, CommandNames.CurrRamp);
                        double dValue = 0;
                        values = voltagecurargs.Split(',');
                        double.TryParse(values[0].Trim(), out dValue);
                        SelectedDevice.Module.CurrRamp.FromRamp = dValue;
                        double.TryParse(values[1].Trim(), out dValue);
                        SelectedDevice.Module.CurrRamp.ToRamp = dValue;
                        double.TryParse(values[2].Trim(), out dValue);
                        SelectedDevice.Module.CurrRamp.Duration.Value = dValue;
                        SelectedDevice.Module.CurrRamp.Trigger = (values[3].Trim() == "0" ? SelectedDevice.Module.CurrRamp.Triggers.FirstOrDefault(x => x.Type == RampTriggerType.Software)
                                                                                      : SelectedDevice.Module.CurrRamp.Triggers.FirstOrDefault(x => x.Type == RampTriggerType.Hardware));



                        //initial slew

                        voltagecurargs = ReadValue.ReadString(SelectedDevice, CommandNames.CurrRampInitialSlew);
                        // Initial slew is Max only when the reply equals "Max Slew", ignoring
                        // case; any other reply selects UserDefined.
                        SelectedDevice.Module.CurrRamp.InitialSlewType = voltagecurargs.ToLowerInvariant() == "Max Slew".ToLowerInvariant() ? SelectedDevice.Module.CurrRamp.InitialSlewTypes.FirstOrDefault(x => x.Type == RampInitialSlewType.Max)
                                                                                                                                        : SelectedDevice.Module.CurrRamp.InitialSlewTypes.FirstOrDefault(x => x.Type == RampInitialSlewType.UserDefined);

                        //voltage ramp value from 0,10,5,0
                        voltagecurargs = ReadValue.ReadString(SelectedDevice, CommandNames.VoltRamp);
                        // Same from,to,duration,trigger layout as the current ramp. These fields
                        // are not trimmed, but TryParse's default number style already accepts
                        // surrounding spaces.
                        values = voltagecurargs.Split(',');
                        double.TryParse(values[0], out dValue);
                        SelectedDevice.Module.VoltRamp.FromRamp = dValue;
                        double.TryParse(values[1], out dValue);
                        SelectedDevice.Module.VoltRamp.ToRamp = dValue;
                        double.TryParse(values[2], out dValue);
                        SelectedDevice.Module.VoltRamp.Duration.Value = dValue;
                        SelectedDevice.Module.VoltRamp.Trigger = (values[3].Trim() == "0" ? SelectedDevice.Module.VoltRamp.Triggers.FirstOrDefault(x => x.Type == RampTriggerType.Software)
                                                                                    : SelectedDevice.Module.VoltRamp.Triggers.FirstOrDefault(x => x.Type == RampTriggerType.Hardware));



                        //initial slew

                        voltagecurargs = ReadValue.ReadString(SelectedDevice, CommandNames.VoltRampInitialSlew);
                        SelectedDevice.Module.VoltRamp.InitialSlewType = voltagecurargs.ToLowerInvariant() == "Max Slew".ToLowerInvariant() ? SelectedDevice.Module.VoltRamp.InitialSlewTypes.FirstOrDefault(x => x.Type == RampInitialSlewType.Max)
                                                                                                    : SelectedDevice.Module.VoltRamp.InitialSlewTypes.FirstOrDefault(x => x.Type == RampInitialSlewType.UserDefined);
                    }

                    // Runs whether or not the settings were re-read. The timer is started only if
                    // not already enabled, so repeated loads do not restart it.
                    if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
                    {

                        if (!SelectedDevice.Module.VoltRamp.RampTimer.IsEnabled)
                        {
                            SelectedDevice.Module.VoltRamp.RampTimer.Start();
                        }
                        // The reply is compared exactly with "RUNNING". A match calls
                        // OnStartVoltRamp, which sends the start command, marks the device busy
                        // and restarts the stopwatch. Otherwise only Init is enabled until the
                        // first tick sets the flags from the reply.
                        string voltrampStatus = ReadValue.ReadString(SelectedDevice, CommandNames.RampState);
                        VoltageRampStatus = voltrampStatus;
                        SelectedDevice.Module.RampStatus = VoltageRampStatus;
                        if (voltrampStatus == "RUNNING")
                        {
                            OnStartVoltRamp();
                        }
                        else
                        {
                            VoltInitEnabled = true; VoltStartEnabled = false; VoltAbortEnabled = false;
                        }
                    }
                    // Current-ramp counterpart of the block above, using the current-ramp timer,
                    // status and flags.
                    if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
                    {

                        if (!SelectedDevice.Module.CurrRamp.RampTimer.IsEnabled)
                        {
                            SelectedDevice.Module.CurrRamp.RampTimer.Start();
                        }
                        string currrampStatus = ReadValue.ReadString(SelectedDevice, CommandNames.RampState);
                        CurrentRampStatus = currrampStatus;
                        SelectedDevice.Module.RampStatus = CurrentRampStatus;
                        if (currrampStatus == "RUNNING")
                        {
                            OnStartCurrRamp();
                        }
                        else
                        {
                            CurrInitEnabled = true; CurrStartEnabled = false; CurrAbortEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the message; the worker's completion handler still clears the loading
                // indicator.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }




        //All methods every  seconds, triggered on ramp timer's initalization 
        private void CurrRampTimer_Tick(object sender, EventArgs e)
        {
            // Polls the current ramp on each timer tick. It copies the module's measurements,
            // queries RampState and maps the reply to flags and a percentage. The checks run in
            // order, with RUNNING first and matched case-sensitively, so a reply is classified by
            // the first state name it contains. A reply matching none leaves the flags as they
            // were and shows 0 percent. A demo device then advances its simulated reply, and
            // cleanup runs if the real reply was COMPLETE or ABORTED.
            try
            {
                //measured vlaues same as source status
                SelectedDevice.Module.CurrRamp.MeasCurr = SelectedDevice.Module.Curr.Measurement;
                SelectedDevice.Module.CurrRamp.MeasVolt = SelectedDevice.Module.Volt.Measurement;

                string rampState = ReadValue.ReadString(SelectedDevice, CommandNames.RampState);
                int percent = 0;
                bool isDone = false, isEnable = false;
                if (rampState.Contains("RUNNING"))
                {
                    var varrStatus = rampState.Split(',')[0];
                    // The percentage is the field after the comma with "%" removed: "RUNNING,40%"
                    // gives 40 and "RUNNING,0" gives 0. A reply without a second field throws, and
                    // the rest of the tick is skipped.
                    percent = Convert.ToInt32(rampState.Split(',')[1].Replace("%", ""));
                    CurrInitEnabled = false; CurrStartEnabled = false; CurrAbortEnabled = true;
                    SelectedDevice.Module.IsRampRunning = true;
                }
                else if (rampState.ToUpperInvariant().Contains("IDLE"))
                {
                    percent = 0;
                    CurrInitEnabled = true; CurrStartEnabled = false; CurrAbortEnabled = false;
                    SelectedDevice.Module.IsRampRunning = false;
                }
                else if (rampState.ToUpperInvariant().Contains("INITIALIZING"))
                {
                    var varrStatus = rampState.Split(',')[0];
                    percent = Convert.ToInt32(rampState.Split(',')[1].Replace("%", ""));
                    CurrInitEnabled = false; CurrStartEnabled = false; CurrAbortEnabled = true;
                    SelectedDevice.Module.IsRampRunning = true;
                }
                else if (rampState.ToUpperInvariant().Contains("COMPLETE"))
                {
                    var varrStatus = rampState.Split(",")[0];
                    percent = 100;
                    // COMPLETE and ABORTED are the states that set isDone and so trigger the
                    // cleanup at the end of the tick.
                    CurrInitEnabled = true; CurrStartEnabled = false; CurrAbortEnabled = false; isDone = true;
                    SelectedDevice.Module.IsRampRunning = false;
                }
                else if (rampState.ToUpperInvariant().Contains("WAITING FOR TRIGGER"))
                {
                    percent = 0;
                    CurrInitEnabled = false;
                    // Start is enabled only for a software trigger; with a hardware trigger, Abort
                    // is the only enabled button.
                    if (SelectedDevice.Module.CurrRamp.Trigger.Type == RampTriggerType.Software)
                    {
                        CurrStartEnabled = true;
                    }
                    else
                    {
                        CurrStartEnabled = false;
                    }
                    CurrAbortEnabled = true;
                    // Reset stops and zeroes the shared stopwatch, so elapsed time shows 00:00:00
                    // while waiting; OnStartCurrRamp restarts it from zero.
                    RampStopWatch.Reset();
                    SelectedDevice.Module.IsRampRunning = true;
                }
                else if (rampState.ToUpperInvariant().Contains("ABORTED"))
                {
                    var varrStatus = rampState.Split(',')[0];
                    percent = Convert.ToInt32(rampState.Split(',')[1].Replace("%", ""));
                    CurrInitEnabled = true; CurrStartEnabled = false; CurrAbortEnabled = false; isDone = true;
                    SelectedDevice.Module.IsRampRunning = false;
                }
                CurrentRampStatus = rampState;
                SelectedDevice.Module.RampStatus = rampState;
                // Integer division gives whole seconds: 2750 ms becomes 2, displayed as
                // "00:00:02".
                SelectedDevice.Module.CurrRamp.RampEngaged = RampStopWatch.ElapsedMilliseconds / (long)1000;
                var timerElapsed = TimeSpan.FromSeconds(SelectedDevice.Module.CurrRamp.RampEngaged);
                SelectedDevice.Module.CurrRamp.RampEngagedTime = timerElapsed.ToString(@"hh\:mm\:ss");

                //To simulate the readback ramping and its status and Current measured. 
                if (SelectedDevice.IsDemoDevice)
                {
                    // The simulation's canned values live in SimulationParameter. CurrSCPIs are
                    // the entries for the "sour:curr?" query and RampSCPIs the entries for
                    // RampState. The code below updates their Value fields to step the simulated
                    // ramp.
                    var CurrSCPIs = SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.GetSCPICommand == "sour:curr?");
                    var RampSCPIs = SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString());


                    // INITIALIZING simulation. initDurTemp is the number of seconds allowed for
                    // the slew from the captured source value to FromRamp: 1 for Max slew,
                    // otherwise |CurrRampSourVal − FromRamp| / (CurrSlew.Value × 1000). With
                    // source 2, FromRamp 0 and CurrSlew 0.001 that is 2 / 1 = 2 seconds.
                    if (CurrentRampStatus.Contains("INITIALIZING"))
                    {
                        double initDurTemp = 0, CurrRampInitSlewduration = 0; // current source status at initilaltion of ramp total slew duration Vsource-vfrom/slew values
                        if (SelectedDevice.Module.CurrRamp.InitialSlewType.Type == RampInitialSlewType.Max)
                        {
                            initDurTemp = 1;
                        }
                        else
                        {
                            CurrRampInitSlewduration = SelectedDevice.Module.CurrSlew.Value * 1000;
                            initDurTemp = (Math.Abs((CurrRampSourVal - (SelectedDevice.Module.CurrRamp.FromRamp)))) / CurrRampInitSlewduration; //time taken from initialzation to reach ramp from part 
                        }
                        // Handles only the first RampState entry, because both paths break. Once
                        // more whole seconds than initDurTemp have elapsed, the entry becomes
                        // WAITING FOR TRIGGER and the stopwatch stops. Otherwise isEnable lets the
                        // readback step below run.
                        foreach (var item in RampSCPIs.ToList())
                        {
                            CurrentRampStatus = item.DefaultValue;                                 //INITIALIZING
                            if (SelectedDevice.Module.CurrRamp.RampEngaged > initDurTemp)
                            {
                                item.Value = "WAITING FOR TRIGGER";
                                CurrentRampStatus = "WAITING FOR TRIGGER";
                                RampStopWatch.Stop();

                                CurrInitEnabled = false;
                                if (SelectedDevice.Module.CurrRamp.Trigger.Type == RampTriggerType.Software)
                                {
                                    CurrStartEnabled = true;
                                }
                                else
                                {
                                    CurrStartEnabled = false;
                                }
                                CurrAbortEnabled = true;
                                isEnable = false;
                                break;
                            }
                            SelectedDevice.Module.CurrRamp.MeasCurr = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent);
                            SelectedDevice.Module.CurrRamp.MeasVolt = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);
                            CurrentRampStatus = item.Value;
                            isEnable = true;
                            break;
                        }
                        if (isEnable)
                        {
                            // Moves the simulated source readback in a straight line from
                            // CurrRampSourVal toward FromRamp over initDurTemp seconds, first
                            // seeding an empty value with FromRamp. Example: source 2, FromRamp 0,
                            // initDurTemp 2 and 1 second elapsed give 2 − 1 × (2 / 2) = 1. At 2
                            // seconds or more the value is exactly FromRamp.
                            foreach (var item in CurrSCPIs.ToList())
                            {
                                if (item.Value == "")
                                {
                                    item.Value = SelectedDevice.Module.CurrRamp.FromRamp.ToString();
                                }

                                {
                                    double measuredDefValue = CurrRampSourVal - SelectedDevice.Module.CurrRamp.FromRamp;
                                    measuredDefValue = Math.Abs(measuredDefValue);
                                    // Whether the step is subtracted or added depends on which
                                    // side of FromRamp the source starts; the step size is the
                                    // same either way.
                                    if (CurrRampSourVal > SelectedDevice.Module.CurrRamp.FromRamp)
                                    {
                                        if (SelectedDevice.Module.CurrRamp.RampEngaged >= initDurTemp)
                                        {
                                            item.Value = (CurrRampSourVal - measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (CurrRampSourVal - SelectedDevice.Module.CurrRamp.RampEngaged * (measuredDefValue / initDurTemp)).ToString();
                                        }
                                    }
                                    else
                                    {
                                        if (SelectedDevice.Module.CurrRamp.RampEngaged >= initDurTemp)
                                        {
                                            item.Value = (CurrRampSourVal + measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (CurrRampSourVal + SelectedDevice.Module.CurrRamp.RampEngaged * (measuredDefValue / initDurTemp)).ToString();
                                        }
                                    }
                                }
                                // Trace output of each simulated value and the elapsed seconds,
                                // for diagnostics.
                                System.Diagnostics.Trace.Write(item.Value + "  " + SelectedDevice.Module.CurrRamp.RampEngaged +" ,");
                            }
                        
                            SelectedDevice.Module.CurrRamp.MeasCurr = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent);
                            // Init progress is distance covered over total distance: source 2,
                            // readback 1 and FromRamp 0 give 1 / 2, written as "INITIALIZING,50%"
                            // for the next tick to parse. An infinite ratio, which comes from a
                            // zero total distance, is not written.
                            var rampx = (Math.Abs(CurrRampSourVal - SelectedDevice.Module.CurrRamp.MeasCurr)) / (Math.Abs(CurrRampSourVal - SelectedDevice.Module.CurrRamp.FromRamp));
                            if (!(double.IsInfinity(rampx)))
                            {
                                RampSCPIs.ToArray()[0].Value = "INITIALIZING," + (Convert.ToInt32(rampx * 100)).ToString() + "%";
                            }
                        }
                    }

                    // RUNNING simulation, evaluated after the INITIALIZING block on the possibly
                    // updated status. When the elapsed seconds reach Duration, the entry becomes
                    // COMPLETE and the readback is left alone; the next tick's real reply then
                    // drives the cleanup.
                    if (CurrentRampStatus.Contains("RUNNING"))
                    {
                        bool canupdate = true;
                        foreach (var item in RampSCPIs.ToList())
                        {
                            CurrentRampStatus = item.DefaultValue;
                            if (SelectedDevice.Module.CurrRamp.RampEngaged >= SelectedDevice.Module.CurrRamp.Duration.Value)
                            {
                                item.Value = "COMPLETE";
                                CurrentRampStatus = item.Value;
                                canupdate = false;
                                break;
                            }
                            SelectedDevice.Module.CurrRamp.MeasCurr = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent);
                            SelectedDevice.Module.CurrRamp.MeasVolt = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);
                            CurrentRampStatus = item.Value;//RUNNING
                            canupdate = true;
                            isDone = false;
                            break;
                        }
                        if (canupdate)
                        {
                            // Straight-line run from FromRamp to ToRamp over Duration seconds.
                            // FromRamp 0, ToRamp 10, Duration 5 and 2 seconds elapsed give 0 + 2 ×
                            // (10 / 5) = 4; with FromRamp 10 and ToRamp 0 the result is 10 − 4 =
                            // 6. Past Duration the value is exactly ToRamp. An empty value is
                            // first seeded from DefaultValue.
                            foreach (var item in CurrSCPIs.ToList())
                            {
                                if (item.Value == "")
                                {
                                    item.Value = item.DefaultValue;
                                }

                                {
                                    double measuredDefValue = SelectedDevice.Module.CurrRamp.FromRamp - SelectedDevice.Module.CurrRamp.ToRamp;
                                    measuredDefValue = Math.Abs(measuredDefValue);
                                    if (SelectedDevice.Module.CurrRamp.FromRamp > SelectedDevice.Module.CurrRamp.ToRamp)
                                    {
                                        if (SelectedDevice.Module.CurrRamp.RampEngaged >= SelectedDevice.Module.CurrRamp.Duration.Value)
                                        {
                                            item.Value = (SelectedDevice.Module.CurrRamp.FromRamp - measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (SelectedDevice.Module.CurrRamp.FromRamp - SelectedDevice.Module.CurrRamp.RampEngaged * (measuredDefValue / SelectedDevice.Module.CurrRamp.Duration.Value)).ToString();
                                        }
                                    }
                                    else
                                    {
                                        if (SelectedDevice.Module.CurrRamp.RampEngaged > SelectedDevice.Module.CurrRamp.Duration.Value)
                                        {
                                            item.Value = (SelectedDevice.Module.CurrRamp.FromRamp + measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (SelectedDevice.Module.CurrRamp.FromRamp + SelectedDevice.Module.CurrRamp.RampEngaged * (measuredDefValue / SelectedDevice.Module.CurrRamp.Duration.Value)).ToString();
                                        }
                                    }
                                }
                                SelectedDevice.Module.CurrRamp.MeasCurr = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent);
                                // Run progress is |FromRamp − readback| / |FromRamp − ToRamp|.
                                // FromRamp 0, readback 4 and ToRamp 10 give 40, written as
                                // "RUNNING,40%". The init handler refuses equal FromRamp and
                                // ToRamp, so the divisor is nonzero for ramps initialized here.
                                RampSCPIs.ToArray()[0].Value = "RUNNING," + Convert.ToInt32(Math.Abs(SelectedDevice.Module.CurrRamp.FromRamp - SelectedDevice.Module.CurrRamp.MeasCurr) / Math.Abs(SelectedDevice.Module.CurrRamp.FromRamp - SelectedDevice.Module.CurrRamp.ToRamp) * 100) + "%";
                            }
                        }
                    }
                }
                // Progress comes from the real reply read at the top of this tick, so simulated
                // changes made above show up on the next tick.
                CurrRampProgressVal = percent;
                // Cleanup after COMPLETE or ABORTED. It stops the stopwatch, resets flags and
                // elapsed time, clears the busy flag and re-enables the apply controls through the
                // messenger. The timer is stopped only when the screen is inactive, so a visible
                // screen keeps showing the later idle state.
                if (isDone)//if complete ,abort or ERROR
                {
                    if (!IsRampScreenActive)
                    {
                        SelectedDevice.Module.CurrRamp.RampTimer.Stop();
                    }
                    RampStopWatch.Stop();
                    SelectedDevice.Module.CurrRamp.IsRampRunning = false;
                    IsCurrRampInitialized = false;
                    CurrInitEnabled = true;
                    CurrStartEnabled = false;
                    CurrAbortEnabled = false;
                    SelectedDevice.Module.IsDeviceBusy = false;
                    WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = true });
                    SelectedDevice.Module.CurrRamp.RampEngagedTime = "00:00:00";
                    SelectedDevice.Module.IsRampRunning = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Polls the voltage ramp, step for step like CurrRampTimer_Tick, using the "sour:volt?"
        /// readback, VoltSlew, VoltRampSourVal and the Volt flags. Here RUNNING is matched
        /// case-insensitively, ABORTED is checked before COMPLETE, and COMPLETE reads no percentage
        /// field.
        /// </summary>
        private void VoltRampTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ////measured vlaues same as source status
                SelectedDevice.Module.VoltRamp.MeasCurr = SelectedDevice.Module.Curr.Measurement;
                SelectedDevice.Module.VoltRamp.MeasVolt = SelectedDevice.Module.Volt.Measurement;
                string rampState = ReadValue.ReadString(SelectedDevice, CommandNames.RampState);
                int percent = 0;
                bool isDone = false, isEnable = false;
                if (rampState.ToUpperInvariant().Contains("RUNNING"))
                {
                    var varrStatus = rampState.Split(",")[0];
                    // Same percentage parsing as the current ramp: "RUNNING,25%" gives 25, and a
                    // reply with no comma throws and ends the tick.
                    percent = Convert.ToInt32(rampState.Split(",")[1].Replace("%", ""));
                    VoltInitEnabled = false; VoltStartEnabled = false; VoltAbortEnabled = true;
                    SelectedDevice.Module.IsRampRunning = true;
                }
                else if (rampState.ToUpperInvariant().Contains("IDLE"))
                {
                    percent = 0;
                    VoltInitEnabled = true; VoltStartEnabled = false; VoltAbortEnabled = false;
                    SelectedDevice.Module.IsRampRunning = false;
                }
                else if (rampState.ToUpperInvariant().Contains("INITIALIZING"))
                {
                    var varrStatus = rampState.Split(",")[0];
                    percent = Convert.ToInt32(rampState.Split(",")[1].Replace("%", ""));
                    VoltInitEnabled = false; VoltStartEnabled = false; VoltAbortEnabled = true;
                    SelectedDevice.Module.IsRampRunning = true;
                }
                else if (rampState.ToUpperInvariant().Contains("WAITING FOR TRIGGER"))
                {
                    percent = 0;
                    VoltInitEnabled = false;

                    if (SelectedDevice.Module.VoltRamp.Trigger.Type == RampTriggerType.Software)
                    {
                        VoltStartEnabled = true;
                    }
                    else
                    {
                        VoltStartEnabled = false;
                    }

                    VoltAbortEnabled = true;
                    // Zeroes the shared stopwatch while waiting; OnStartVoltRamp restarts it.
                    RampStopWatch.Reset();
                    SelectedDevice.Module.IsRampRunning = true;
                }
                else if (rampState.ToUpperInvariant().Contains("ABORTED"))
                {
                    var varrStatus = rampState.Split(",")[0];
                    percent = Convert.ToInt32(rampState.Split(",")[1].Replace("%", ""));
                    VoltInitEnabled = true; VoltStartEnabled = false; VoltAbortEnabled = false; isDone = true;
                    SelectedDevice.Module.IsRampRunning = false;
                }
                else if (rampState.ToUpperInvariant().Contains("COMPLETE"))
                {
                    percent = 100;
                    VoltInitEnabled = true; VoltStartEnabled = false; VoltAbortEnabled = false; isDone = true;
                    SelectedDevice.Module.IsRampRunning = false;
                }
                VoltageRampStatus = rampState;
                SelectedDevice.Module.RampStatus = rampState;
                // Whole seconds by integer division, as in the current-ramp tick: 1999 ms gives 1.
                SelectedDevice.Module.VoltRamp.RampEngaged = RampStopWatch.ElapsedMilliseconds / (long)1000;

                var timerElapsed = TimeSpan.FromSeconds(SelectedDevice.Module.VoltRamp.RampEngaged);

                SelectedDevice.Module.VoltRamp.RampEngagedTime = timerElapsed.ToString(@"hh\:mm\:ss");

                //To simulate the readback ramping and its status and volage measured. 
                if (SelectedDevice.IsDemoDevice)
                {
                    // The demo simulation uses the entries for the "sour:volt?" query and those
                    // for RampState.
                    var voltSCPIs = SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.GetSCPICommand == "sour:volt?");
                    var RampSCPIs = SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString());


                    //operational check "INITIALIZING" start...

                    if (VoltageRampStatus.Contains("INITIALIZING"))
                    {
                        // Seconds allowed for the initial slew: 1 for Max slew, otherwise
                        // |VoltRampSourVal − FromRamp| / (VoltSlew.Value × 1000). Source 5,
                        // FromRamp 0 and VoltSlew 0.005 give 5 / 5 = 1 second.
                        double initDurTemp = 0, voltRampInitSlewduration = 0; // current source status at initilaltion of ramp total slew duration Vsource-vfrom/slew values
                        if (SelectedDevice.Module.VoltRamp.InitialSlewType.Type == RampInitialSlewType.Max)
                        {
                            initDurTemp = 1;
                        }
                        else
                        {
                            voltRampInitSlewduration = SelectedDevice.Module.VoltSlew.Value * 1000;
                            initDurTemp = (Math.Abs((VoltRampSourVal - (SelectedDevice.Module.VoltRamp.FromRamp)))) / voltRampInitSlewduration; //time taken from initialzation to reach ramp from part 
                        }
                        foreach (var item in RampSCPIs.ToList())
                        {
                            VoltageRampStatus = item.DefaultValue;                                 //INITIALIZING
                            // The comparison is strictly greater, so with initDurTemp 1 the switch
                            // to WAITING FOR TRIGGER happens at 2 whole seconds, not 1.
                            if (SelectedDevice.Module.VoltRamp.RampEngaged > initDurTemp)
                            {
                                item.Value = "WAITING FOR TRIGGER";
                                VoltageRampStatus = "WAITING FOR TRIGGER";
                                RampStopWatch.Stop();

                                VoltInitEnabled = false;
                                if (SelectedDevice.Module.VoltRamp.Trigger.Type == RampTriggerType.Software)
                                {
                                    VoltStartEnabled = true;
                                }
                                else
                                {
                                    VoltStartEnabled = false;
                                }
                                VoltAbortEnabled = true;
                                break;
                            }
                            SelectedDevice.Module.VoltRamp.MeasVolt = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);
                            SelectedDevice.Module.VoltRamp.MeasCurr = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent);
                            VoltageRampStatus = item.Value;
                            isEnable = true;
                            break;
                        }
                        if (isEnable)
                        {
                            // Straight-line step from VoltRampSourVal to FromRamp: source 5,
                            // FromRamp 0, initDurTemp 2 and 1 second elapsed give 5 − 1 × (5 / 2)
                            // = 2.5.
                            foreach (var item in voltSCPIs.ToList())
                            {
                                if (item.Value == "")
                                {
                                    item.Value = SelectedDevice.Module.VoltRamp.FromRamp.ToString();
                                }

                                {
                                    double measuredDefValue = VoltRampSourVal - SelectedDevice.Module.VoltRamp.FromRamp;
                                    measuredDefValue = Math.Abs(measuredDefValue);
                                    if (VoltRampSourVal > SelectedDevice.Module.VoltRamp.FromRamp)
                                    {
                                        if (SelectedDevice.Module.VoltRamp.RampEngaged >= initDurTemp)
                                        {
                                            item.Value = (VoltRampSourVal - measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (VoltRampSourVal - SelectedDevice.Module.VoltRamp.RampEngaged * (measuredDefValue / initDurTemp)).ToString();
                                        }
                                    }
                                    else
                                    {
                                        if (SelectedDevice.Module.VoltRamp.RampEngaged >= initDurTemp)
                                        {
                                            item.Value = (VoltRampSourVal + measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (VoltRampSourVal + SelectedDevice.Module.VoltRamp.RampEngaged * (measuredDefValue / initDurTemp)).ToString();
                                        }
                                    }
                                }

                            }
                            SelectedDevice.Module.VoltRamp.MeasVolt = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);
                            // Init progress as in the current ramp: source 5, readback 2.5 and
                            // FromRamp 0 give 50, written as "INITIALIZING,50%".
                            var rampx = (Math.Abs(VoltRampSourVal - SelectedDevice.Module.VoltRamp.MeasVolt)) / (Math.Abs(VoltRampSourVal - SelectedDevice.Module.VoltRamp.FromRamp));
                            if (!(double.IsInfinity(rampx)))
                            {
                                RampSCPIs.ToArray()[0].Value = "INITIALIZING," + (Convert.ToInt32(rampx * 100)).ToString() + "%";
                            }
                        }
                    }
                    //operational check "INITIALIZING" end...

                    //operational check "RUNNING" start...
                    if (VoltageRampStatus.Contains("RUNNING"))
                    {
                        // RUNNING simulation as for the current ramp; reaching Duration turns the
                        // entry into COMPLETE and skips the readback step.
                        bool canupdate = true;
                        foreach (var item in RampSCPIs.ToList())
                        {
                            VoltageRampStatus = item.DefaultValue;
                            if (SelectedDevice.Module.VoltRamp.RampEngaged >= SelectedDevice.Module.VoltRamp.Duration.Value)
                            {
                                item.Value = "COMPLETE";
                                VoltageRampStatus = item.Value;
                                canupdate = false;
                                break;
                            }
                            SelectedDevice.Module.VoltRamp.MeasCurr = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent);
                            SelectedDevice.Module.VoltRamp.MeasVolt = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);
                            VoltageRampStatus = item.Value;//RUNNING
                            canupdate = true;
                            isDone = false;
                            break;
                        }
                        if (canupdate)
                        {
                            foreach (var item in voltSCPIs.ToList())
                            {
                                if (item.Value == "")
                                {
                                    item.Value = item.DefaultValue;
                                }

                                {
                                    // Straight-line step from FromRamp to ToRamp: FromRamp 0,
                                    // ToRamp 20, Duration 10 and 3 seconds elapsed give 0 + 3 ×
                                    // (20 / 10) = 6.
                                    double measuredDefValue = SelectedDevice.Module.VoltRamp.FromRamp - SelectedDevice.Module.VoltRamp.ToRamp;
                                    measuredDefValue = Math.Abs(measuredDefValue);
                                    if (SelectedDevice.Module.VoltRamp.FromRamp > SelectedDevice.Module.VoltRamp.ToRamp)
                                    {
                                        if (SelectedDevice.Module.VoltRamp.RampEngaged >= SelectedDevice.Module.VoltRamp.Duration.Value)
                                        {
                                            item.Value = (SelectedDevice.Module.VoltRamp.FromRamp - measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (SelectedDevice.Module.VoltRamp.FromRamp - SelectedDevice.Module.VoltRamp.RampEngaged * (measuredDefValue / SelectedDevice.Module.VoltRamp.Duration.Value)).ToString();
                                        }
                                    }
                                    else
                                    {
                                        if (SelectedDevice.Module.VoltRamp.RampEngaged >= SelectedDevice.Module.VoltRamp.Duration.Value)
                                        {
                                            item.Value = (SelectedDevice.Module.VoltRamp.FromRamp + measuredDefValue).ToString();
                                        }
                                        else
                                        {
                                            item.Value = (SelectedDevice.Module.VoltRamp.FromRamp + SelectedDevice.Module.VoltRamp.RampEngaged * (measuredDefValue / SelectedDevice.Module.VoltRamp.Duration.Value)).ToString();
                                        }
                                    }
                                }
                                SelectedDevice.Module.VoltRamp.MeasVolt = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage);

                                // Run progress: FromRamp 0, readback 6 and ToRamp 20 give 30,
                                // written as "RUNNING,30%".
                                RampSCPIs.ToArray()[0].Value = "RUNNING," + Convert.ToInt32(Math.Abs(SelectedDevice.Module.VoltRamp.FromRamp - SelectedDevice.Module.VoltRamp.MeasVolt) / Math.Abs(SelectedDevice.Module.VoltRamp.FromRamp - SelectedDevice.Module.VoltRamp.ToRamp) * 100) + "%";
                            }
                        }
                    }
                }
                VoltRampProgressVal = percent;
                // Same cleanup as the current ramp after COMPLETE or ABORTED, including the timer
                // stop only when the screen is inactive.
                if (isDone) //if complete ,abort or ERROR
                {
                    if (!IsRampScreenActive)
                    {
                        SelectedDevice.Module.VoltRamp.RampTimer.Stop();
                    }
                    RampStopWatch.Stop();
                    SelectedDevice.Module.VoltRamp.IsRampRunning = false;
                    IsVoltRampInitilazied = false;
                    VoltInitEnabled = true;
                    VoltStartEnabled = false;
                    VoltAbortEnabled = false;
                    SelectedDevice.Module.IsDeviceBusy = false;

                    WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = true });
                    SelectedDevice.Module.VoltRamp.RampEngagedTime = "00:00:00";

                    SelectedDevice.Module.IsRampRunning = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        private void OnAbortCurrRamp()
        {
            // Sends the abort command and resets the current ramp's local state at once, including
            // zeroed measurements, without waiting for the instrument's reply. The next tick reads
            // the aborted state and runs its cleanup as well. On a demo device the simulated
            // RampState is rewritten to an ABORTED reply.
            try
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.AbortRampTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                SelectedDevice.Module.CurrRamp.IsRampRunning = false;
                SelectedDevice.Module.CurrRamp.RampEngagedTime = "00:00:00";
                SelectedDevice.Module.CurrRamp.MeasCurr = 0.0;
                SelectedDevice.Module.CurrRamp.MeasVolt = 0.0;
                IsLoading = false;
                SelectedDevice.Module.IsRampRunning = false;
                IsCurrRampInitialized = false;
                SelectedDevice.Module.IsDeviceBusy = false;
                WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = true });
                if (SelectedDevice.isDemoDevice)
                {
                    foreach (var item in SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString()).ToList())
                    {
                        var responseString = item.Value;
                        // Waiting for a trigger carries no progress, so the state becomes
                        // "ABORTED,0". Otherwise the percentage of the stored reply is kept, with
                        // "RUNNING,40%" becoming "ABORTED,40%". A stored reply without a comma
                        // throws and is logged.
                        if (CurrentRampStatus.ToUpperInvariant().Contains("WAITING FOR TRIGGER"))
                        {
                            item.Value = "ABORTED,0";
                        }
                        else
                        {
                            var percent = Convert.ToInt32(responseString.Split(',')[1]?.Replace("%", ""));
                            item.Value = "ABORTED," + percent + "%";
                        }
                        CurrentRampStatus = item.Value;
                    }
                    // A demo device gets the final button state immediately; for a real device the
                    // next tick sets it from the reply.
                    CurrInitEnabled = true; CurrStartEnabled = false; CurrAbortEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        private void OnStartCurrRamp(string status = "IDLE")
        {
            // Sends the software-trigger start command, marks the device busy and disables the
            // apply controls through the messenger. On a demo device the simulated state is set to
            // running at 0 percent. Restarting the stopwatch makes RampEngaged count from the
            // start, which the RUNNING simulation compares with Duration.
            try
            {
                SelectedDevice.Module.IsDeviceBusy = true;
                WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = false });
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.StartRampSwTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

                if (SelectedDevice.isDemoDevice)
                {
                    // ToArray()[0] needs at least one RampState simulation entry; with none it
                    // throws and the error is logged.
                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString()).ToArray()[0].Value = "RUNNING,0";
                }
                // Restart already zeroes and starts the stopwatch, and calling Start on a running
                // stopwatch leaves it unchanged.
                RampStopWatch.Restart();
                RampStopWatch.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        private void OnAbortVoltRamp()
        {
            // Voltage counterpart of OnAbortCurrRamp. It sends the same abort command and resets
            // the same local state, except that the measurements are kept and the button flags are
            // left for the next tick to set.
            try
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.AbortRampTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                SelectedDevice.Module.VoltRamp.IsRampRunning = false;
                SelectedDevice.Module.VoltRamp.RampEngagedTime = "00:00:00";
                IsLoading = false;
                SelectedDevice.Module.IsRampRunning = false;
                IsVoltRampInitilazied = false;
                SelectedDevice.Module.IsDeviceBusy = false;
                WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = true });

                if (SelectedDevice.isDemoDevice)
                {
                    foreach (var item in SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString()).ToList())
                    {
                        var responseString = item.Value;
                        // As for the current ramp: waiting for a trigger gives "ABORTED,0";
                        // otherwise the stored percentage is carried over.
                        if (VoltageRampStatus.ToUpperInvariant().Contains("WAITING FOR TRIGGER"))
                        {
                            item.Value = "ABORTED,0";
                        }
                        else
                        {
                            var percent = Convert.ToInt32(responseString.Split(',')[1]?.Replace("%", ""));
                            item.Value = "ABORTED," + percent + "%";
                        }
                        VoltageRampStatus = item.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        private void OnStartVoltRamp()
        {
            // Voltage counterpart of OnStartCurrRamp. The demo reply written here includes the
            // percent sign, and the tick parses both forms.
            try
            {
                SelectedDevice.Module.IsDeviceBusy = true;
                WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = false });
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.StartRampSwTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

                if (SelectedDevice.isDemoDevice)
                {
                    //just to test the Demo
                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString()).ToArray()[0].Value = "RUNNING,0%";
                }
                RampStopWatch.Restart();
                RampStopWatch.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        private void OnInitializeCurrRamp()
        {
            // Checks the range, then brings the instrument to a known state: it clears errors,
            // re-reads the output state and asks for confirmation if the output is off. With the
            // output on, it aborts any active ramp, writes the initial slew type, voltage limits
            // and ramp parameters, waits half a second and sends init. On success it disables the
            // apply controls, marks the device busy and starts the stopwatch for the init phase.
            try
            {
                // Exact comparison of doubles: 0 and 0 are rejected with an alert, while 0 and
                // 0.0001 pass.
                if (SelectedDevice.Module.CurrRamp.FromRamp != SelectedDevice.Module.CurrRamp.ToRamp)
                {
                    SelectedDevice.Module.CurrRamp.IsRampRunning = false;
                    // Marks an init attempt as begun; it is cleared after a successful init
                    // command or by the dialog handler.
                    IsCurrRampInitialized = true;
                    // Zeroes elapsed time so the init phase is timed from the Start call after the
                    // init command.
                    RampStopWatch.Reset();
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ClearError, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                    //re validate the output state
                    bool outputState = ReadValue.ReadString(SelectedDevice, CommandNames.OutputState).ToUpper() == "ON" ? true : false;
                    // IsJustRead brackets the assignment, as elsewhere in this class when a value
                    // comes from the instrument.
                    SelectedDevice.Module.OutputState.IsJustRead = true;
                    SelectedDevice.Module.OutputState.Value = outputState;
                    SelectedDevice.Module.OutputState.IsJustRead = false;

                    // Before the output is switched on, the user must agree to power being
                    // applied. The answer arrives through OnConfirmationWindowClosed, which sets
                    // CanInItRamp. It is cleared while the dialog is open, and a yes runs this
                    // method again, so this call stops after showing the dialog.
                    if (SelectedDevice.Module.OutputState.Value == false) //if the output state is off
                    {
                        string alertContent = "Output State is not \"ON\". Running this test" + Environment.NewLine +
                                              "will cause the output state to \"ON\" and power will" + Environment.NewLine +
                                              "be applied to the EUT. Do you wish to continue?";
                        CanInItRamp = false;
                        DialogParameters confirmationwindowParameters = new DialogParameters();
                        // Invoke at Send priority builds and shows the dialog on the UI thread,
                        // whichever thread this handler runs on.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            confirmationwindowParameters = new DialogParameters();
                            confirmationwindowParameters.Content = alertContent;
                            confirmationwindowParameters.OkButtonContent = "Yes";
                            confirmationwindowParameters.CancelButtonContent = "No";
                            // Closed handlers run in the order they were added.
                            // OnConfirmationWindowClosed sets CanInItRamp from the answer first,
                            // so the lambda after it sees the result and re-enters
                            // OnInitializeCurrRamp only on Yes.
                            confirmationwindowParameters.Closed += OnConfirmationWindowClosed;
                            confirmationwindowParameters.Closed += (s, args) => { if (CanInItRamp) OnInitializeCurrRamp(); };
                            confirmationwindowParameters.Owner = Application.Current.MainWindow;
                            RadWindow.Confirm(confirmationwindowParameters);
                        }, System.Windows.Threading.DispatcherPriority.Send);
                        return;
                    }
                    else
                    {
                        // The output is already on, so the method continues without asking.
                        CanInItRamp = true;
                    }
                    if (CanInItRamp)
                    {
                        // An active ramp, judged from the last status text ignoring case, is
                        // aborted before new settings are written.
                        if (CurrentRampStatus.ToLowerInvariant().Contains("RUNNING".ToLowerInvariant()) || 
                            CurrentRampStatus.ToLowerInvariant().Contains("INITIALIZING".ToLowerInvariant()) ||
                            (CurrentRampStatus.ToLowerInvariant().Contains("WAITING FOR TRIGGER".ToLowerInvariant())))
                        {
                            //abort ramp before reinitializing 
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.AbortRampTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                        }

                        // The initial slew is written as "1" for Max slew and "0" for UserDefined.
                        string initialSlewTypeString = "0";
                        if (SelectedDevice.Module.CurrRamp.InitialSlewType.Type == RampInitialSlewType.Max)
                        { initialSlewTypeString = "1"; }

                        //send ramp settings for initialsing
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CurrRampInitialSlew, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + initialSlewTypeString);
                        // The current ramp's limits go to the voltage limit commands, matching how
                        // ReadRampSettings loads them.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.VoltageHighLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.CurrRamp.HighLimitValue);
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.VoltageLowLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.CurrRamp.LowLimitValue);
                        var rampOperationResult = new SimpleOperationResult();
                        // Parameters are sent as from,to,duration,trigger, with trigger 0 for
                        // Software and 1 for Hardware. From 0, To 10, Duration 5 and Software give
                        // "0,10,5,0", the layout ReadRampSettings parses back.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CurrRamp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + $"{SelectedDevice.Module.CurrRamp.FromRamp},{SelectedDevice.Module.CurrRamp.ToRamp},{SelectedDevice.Module.CurrRamp.Duration.Value},{(SelectedDevice.Module.CurrRamp.Trigger.Type == RampTriggerType.Software ? 0 : 1)}");
                        // Blocks the calling thread for 500 ms before init; when called from a
                        // command or the dialog callback, that thread is the UI thread.
                        Thread.Sleep(500);
                        //init ramp
                        if (SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.InitRamp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)).IsOperationSuccessful)
                        {
                            WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable =false });

                            if (SelectedDevice.isDemoDevice)
                            {
                                // Seeds the simulated state and captures the programmed current as
                                // the start point of the simulated initial slew.
                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString()).ToArray()[0].Value = "INITIALIZING,0%";
                                CurrRampSourVal = ReadValue.ReadDouble(SelectedDevice, CommandNames.Current);
                            }
                            IsLoading = false;
                            IsCurrRampInitialized = false;
                            SelectedDevice.Module.CurrRamp.RampEngaged = 0.0;
                            // Starts the stopwatch that was zeroed earlier, so the first ticks
                            // time the INITIALIZING phase.
                            RampStopWatch.Start();
                            SelectedDevice.Module.CurrRamp.IsRampRunning = true;
                            SelectedDevice.Module.IsRampRunning = true;
                            SelectedDevice.Module.IsDeviceBusy = true;
                        }
                    }
                }
                else
                {
                    // Equal From and To values are refused here, with an alert shown on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    { RadWindow.Alert(new DialogParameters { Content = " 'From Current' and 'To Current' can't be same", Owner = Application.Current.MainWindow }); }));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        private void OnInitializeVoltRamp()
        {
            // Voltage counterpart of OnInitializeCurrRamp, with the same checks, confirmation and
            // abort before init. It writes the current limits chosen by operating mode and the
            // voltage ramp parameters, and a demo device captures the programmed voltage.
            try
            {
                if (SelectedDevice.Module.VoltRamp.FromRamp != SelectedDevice.Module.VoltRamp.ToRamp)
                {
                    SelectedDevice.Module.VoltRamp.IsRampRunning = false;
                    IsVoltRampInitilazied = true;
                    RampStopWatch.Reset();
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ClearError, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                    //re validate the output state
                    bool outputState = ReadValue.ReadString(SelectedDevice, CommandNames.OutputState).ToUpper() == "ON" ? true : false;
                    SelectedDevice.Module.OutputState.IsJustRead = true;
                    SelectedDevice.Module.OutputState.Value = outputState;
                    SelectedDevice.Module.OutputState.IsJustRead = false;

                    // Same confirmation flow as the current ramp: Yes re-enters this method
                    // through the Closed lambda, after OnConfirmationWindowClosed has set
                    // CanInItRamp.
                    if (SelectedDevice.Module.OutputState.Value == false) //if the output state is off
                    {
                        string alertContent = "Output State is not \"ON\". Running this test" + Environment.NewLine +
                                              "will cause the output state to \"ON\" and power will" + Environment.NewLine +
                                              "be applied to the EUT. Do you wish to continue?";
                        CanInItRamp = false;
                        DialogParameters confirmationwindowParameters = new DialogParameters();
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            confirmationwindowParameters = new DialogParameters();
                            confirmationwindowParameters.Content = alertContent;
                            confirmationwindowParameters.OkButtonContent = "Yes";
                            confirmationwindowParameters.CancelButtonContent = "No";
                            confirmationwindowParameters.Closed += OnConfirmationWindowClosed;
                            confirmationwindowParameters.Closed += (s, args) => { if (CanInItRamp) OnInitializeVoltRamp(); };
                            confirmationwindowParameters.Owner = Application.Current.MainWindow;
                            RadWindow.Confirm(confirmationwindowParameters);
                        }, System.Windows.Threading.DispatcherPriority.Send);
                        return;
                    }
                    else
                    {
                        CanInItRamp = true;
                    }
                    if (CanInItRamp)
                    {
                        if (VoltageRampStatus.ToLowerInvariant().Contains("RUNNING".ToLowerInvariant()) || 
                            VoltageRampStatus.ToLowerInvariant().Contains("INITIALIZING".ToLowerInvariant()) ||
                            VoltageRampStatus.ToLowerInvariant().Contains("WAITING FOR TRIGGER".ToLowerInvariant()))
                        {
                            //abort ramp before reinitializing 
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.AbortRampTrig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                        }

                        string initialSlewTypeString = "0";
                        if (SelectedDevice.Module.VoltRamp.InitialSlewType.Type == RampInitialSlewType.Max)
                        { initialSlewTypeString = "1"; }
                        // Trace output of the programmed voltage, for diagnostics.
                        Trace.WriteLine(ReadValue.ReadDouble(SelectedDevice, CommandNames.Voltage));

                        //send ramp settings for initialsing
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.VoltRampInitialSlew, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + initialSlewTypeString);
                        // Same mode rules as ReadRampSettings: SOURCE writes the positive current
                        // limit, ELOAD the negative, and None both.
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE ||
                            SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.None)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CurrentPositiveLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.VoltRamp.HighLimitValue);
                        }
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD ||
                            SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.None)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CurrentNegativeLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.VoltRamp.LowLimitValue);
                        }
                        var rampOperationResult = new SimpleOperationResult();
                        // Same from,to,duration,trigger layout as the current ramp; From 0, To 20,
                        // Duration 10 and Hardware give "0,20,10,1".
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.VoltRamp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.VoltRamp.FromRamp},{SelectedDevice.Module.VoltRamp.ToRamp},{SelectedDevice.Module.VoltRamp.Duration.Value},{(SelectedDevice.Module.VoltRamp.Trigger.Type == RampTriggerType.Software ? 0 : 1)}");

                        Thread.Sleep(500);
                        //init ramp
                        var xr = SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.InitRamp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)}");
                        if (xr.IsOperationSuccessful)
                        {
                            WeakReferenceMessenger.Default.Send<ApplySelectedDeviceEnableMessageItem>(new ApplySelectedDeviceEnableMessageItem { IsApplyModelEnable = false });

                            if (SelectedDevice.IsDemoDevice)
                            {
                                // The seeded demo state has no percent sign, and the tick's
                                // removal of "%" lets both forms parse to 0.
                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RampState.ToString()).ToArray()[0].Value = "INITIALIZING,0";
                                Trace.WriteLine(ReadValue.ReadDouble(SelectedDevice, CommandNames.Voltage));
                                // Captures the programmed voltage as the start point of the
                                // simulated initial slew.
                                VoltRampSourVal = ReadValue.ReadDouble(SelectedDevice, CommandNames.Voltage);
                                Trace.WriteLine(VoltRampSourVal);
                            }
                            IsLoading = false;
                            IsVoltRampInitilazied = false;
                            SelectedDevice.Module.VoltRamp.RampEngaged = 0.0;
                            RampStopWatch.Start();
                            SelectedDevice.Module.VoltRamp.IsRampRunning = true;
                            SelectedDevice.Module.IsRampRunning = true;
                            SelectedDevice.Module.IsDeviceBusy = true;
                        }
                    }
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    { RadWindow.Alert(new DialogParameters { Content = " 'From Voltage' and 'To Voltage' can't be same", Owner = Application.Current.MainWindow }); }));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        private void OnConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            // Handles the confirmation answer for both ramps. Yes switches the output on, re-reads
            // it, updates the model if it differs and sets CanInItRamp. No clears CanInItRamp, and
            // a close with no result also clears both init flags. An exception clears the init
            // flags and leaves CanInItRamp unchanged.
            try
            {
                if (e.DialogResult == true) //if user click ok
                {
                    //set output state
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "ON");
                    //re-validate the output state
                    bool outputState = ReadValue.ReadString(SelectedDevice, CommandNames.OutputState).ToUpper() == "ON" ? true : false;
                    // The model is changed only when the fresh reading differs, with IsJustRead
                    // bracketing the change as in the init handlers.
                    if (SelectedDevice.Module.OutputState.Value != outputState)
                    {
                        SelectedDevice.Module.OutputState.IsJustRead = true;
                        SelectedDevice.Module.OutputState.Value = outputState;
                        SelectedDevice.Module.OutputState.IsJustRead = false;
                    }
                    //ramp initialization 
                    CanInItRamp = true;
                }
                else if (e.DialogResult == false)
                {
                    // On No the init flags keep their values; only CanInItRamp is cleared, so the
                    // Closed lambda does not re-enter init.
                    CanInItRamp = false;

                }
                else
                {
                    CanInItRamp = false;
                    IsVoltRampInitilazied = false;
                    IsCurrRampInitialized = false;

                }
            }
            catch (Exception)
            {
                IsVoltRampInitilazied = false;
                IsCurrRampInitialized = false;
            }
        }
    }
}

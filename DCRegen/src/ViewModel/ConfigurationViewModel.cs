/*
 * Keeps a power module's configuration settings in step with the instrument over SCPI, in both
 * directions. Change handlers on the module's observable settings send a set command when a value
 * changes while its IsJustRead flag is down. Numeric settings are read back at once. Choice
 * settings only raise an Update marker, which a matching UIUpdate method later consumes by
 * querying the device and reselecting the entry through UpdateValue. Read starts a background
 * worker that raises IsJustRead on every watched setting, reads the whole configuration, then
 * lowers the flags. CommonReadConfigurationSettings picks the slew command fields, and every slew
 * handler then uses them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ComponentModel;

using System.Windows.Controls;
using DCRegen.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Utility;
using System.Windows;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// View model bound to one DeviceModel. All reads go through the shared ReadValue helper and
    /// all writes through SelectedDevice.CommunicationService. Nearly every member dereferences
    /// SelectedDevice.Module and its nested objects without null checks, so the device passed to
    /// the constructor must already have its module, ExtRef and value objects built.
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for SelectedDevice. The constructor sets it and subscribes to this
        /// device's module objects. Assigning another device later through the public setter raises
        /// no change notification and leaves the handlers attached to the first device's module.
        /// </summary>
        DeviceModel _selectedDevice;
        /// <summary>
        /// True for SOURCE and bidirectional operating modes once ReadConfigurationsSettings has
        /// run. The setter raises PropertyChanged on every assignment, even when the value does not
        /// change, so bindings refresh each time a read completes.
        /// </summary>
        public bool IsSourceMode
        {
            get
            {
                return _isSourcemode;
            }
            set
            {
                _isSourcemode = value;
                OnPropertyChanged("IsSourceMode");
            }
        }

        /// <summary>
        /// True only when the operating mode read from the device is bi_DIR. SOURCE, ELOAD and any
        /// other mode leave it false.
        /// </summary>
        public bool IsSinkMode
        {
            get
            {
                return _isSinkMode;
            }
            set
            {
                _isSinkMode = value;
                OnPropertyChanged("IsSinkMode");

            }
        }

        /// <summary>
        /// The constructor sets it to false. Like the other two mode flags, it raises
        /// PropertyChanged on every set.
        /// </summary>
        public bool IsELoadMode
        {
            get
            {
                return _isELoadMode;
            }
            set
            {
                _isELoadMode = value;
                OnPropertyChanged("IsELoadMode");

            }
        }
        /// <summary>
        /// The device whose module this view model reads and writes. The getter and setter do no
        /// checks and raise no notification.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
            }
        }


        public RelayCommand outputsenseCommand { get; set; }
        /// <summary>
        /// Pending read-back markers, one per choice setting. A change handler sets Update to true
        /// right after writing a new selection to the device. The matching UIUpdate method checks
        /// the marker, clears it, and only then queries the device, so each write leads to at most
        /// one read-back, even when that read fails.
        /// </summary>
        UpdateOutputSense UpdateOutputSense;
        UpdatePolarityState UpdatePolarityState;
        UpdateIsolationPolRelay UpdateIsolationPolRelay;


        /// <summary>
        /// The external-reference and remote-inhibit markers follow the same write-then-read-back
        /// pattern. The OVPExtRefMode branch of VoltExtRefSource_PropertyChanged sets
        /// UpdateOVPExtRefMode, and OVPExtRefModesUIUpdate consumes it.
        /// </summary>
        UpdateVoltExtRefSource UpdateVoltExtRefSource;
        UpdateVoltExtRefMode UpdateVoltExtRefMode;
        UpdateCurrExtRefMode UpdateCurrExtRefMode;
        UpdateCurrExtRefSource UpdateCurrExtRefSource;
        UpdateRemoteInhibitState UpdateRemoteInhibitState;
        UpdateRemoteInhibitType UpdateRemoteInhibitType;
        UpdateRemoteInhibitMode UpdateRemoteInhibitMode;
        UpdateOVPExtRefMode UpdateOVPExtRefMode;

        /// <summary>
        /// ConfigModule_PropertyChanged sets these markers when the slew type, slew mode or
        /// parallel operating mode changes. SlewTypeUIUpdate, SlewModeUIUpdate and
        /// ParallelOperatingModeUIUpdate consume them.
        /// </summary>
        UpdateSlewType UpdateSlewType;
        UpdateSlewMode UpdateSlewMode;
        UpdateParallelOperatingMode UpdateParallelOperatingMode;
        private bool _isSourcemode;
        private bool _isSinkMode;
        private bool _isELoadMode;

        /// <summary>
        /// Command id for the slew mode of the active slew family (voltage, current or power).
        /// CommonReadConfigurationSettings assigns it, and it holds default(CommandNames) until
        /// that runs. Of the five slew command properties, only this one raises PropertyChanged.
        /// </summary>
        CommandNames slewModecommand;
        public CommandNames SlewModeCommand
        {
            get { return slewModecommand; }
            set
            {
                slewModecommand = value;

                OnPropertyChanged("SlewModeCommand");
            }
        }

        /// <summary>
        /// Slew type command of the active family. UpdateValue compares its command argument with
        /// this field and with SlewModeCommand, so a slew reply is recognised under whichever
        /// family the last configuration read selected.
        /// </summary>
        CommandNames slewtypecommand;
        public CommandNames Slewtypecommand
        {
            get { return slewtypecommand; }
            // The setter stores the value without raising PropertyChanged.
            set { slewtypecommand = value;

            }
        }

        /// <summary>
        /// Command that queries the upper bound. OnSlewTypeChanged and UpdateValue apply it to both
        /// the rising and the falling controls of the selected slew type.
        /// </summary>
        CommandNames slewrateMax;
        public CommandNames SlewrateMax
        {
            get { return slewrateMax; }
            set
            {
                slewrateMax = value;

            }
        }

        /// <summary>
        /// Command that queries the lower bound, applied to the same four controls as the upper
        /// bound.
        /// </summary>
        CommandNames slewrateMin;
        public CommandNames SlewrateMin
        {
            get { return slewrateMin; }
            set
            {
                slewrateMin = value;

            }
        }


        /// <summary>
        /// Command whose set argument and reply both carry the rising and falling values as one
        /// comma-separated pair, for example "0.50000,1.00000". Index 0 of the split is always the
        /// rising value and index 1 the falling value.
        /// </summary>
        CommandNames slewCommand;
        public CommandNames SlewCommand
        {
            get { return slewCommand; }
            set { slewCommand = value;

            }
        }




        /// <summary>
        /// Caption that CommonReadConfigurationSettings switches among voltage, current and power
        /// slew. It raises PropertyChanged on every set.
        /// </summary>
        string _slewHeading;
        public string SlewHeading
        {
            get { return _slewHeading; }
            set
            {
                _slewHeading = value;
                OnPropertyChanged("SlewHeading");

            }
        }

        /// <summary>
        /// Units text paired with SlewHeading: "(V/ms)", "(A/ms)" or "(kW/ms)".
        /// </summary>
        string _slewUnits;
        public string SlewUnits
        {
            get { return _slewUnits; }
            set
            {
                _slewUnits = value;
                OnPropertyChanged("SlewUnits");

            }
        }


        /// <summary>
        /// Query helper used for every device read in this class. ReadString and ReadDouble take
        /// the device and a command id and return the reply.
        /// </summary>
        ReadValue ReadValue = new ReadValue();
        /// <summary>
        /// Worker that runs the full configuration read off the calling thread. Read checks IsBusy
        /// before starting it, so only one read runs at a time.
        /// </summary>
        BackgroundWorker GetSystemModeSettings = new BackgroundWorker();
        /// <summary>
        /// Sets the state shown before any device read: source mode only, and a generic slew
        /// caption with volts-per-millisecond units. It then wires the worker, creates the
        /// read-back markers and subscribes the change handlers. The constructor does no device
        /// I/O; values appear only after Read or ReadConfigurationsSettings.
        /// </summary>
        public ConfigurationViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;

            IsSourceMode = true;
            IsSinkMode = false;
            IsELoadMode = false;
            SlewHeading = "Slew Settings";
            SlewUnits = "(V/ms)";

            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised on the
            // synchronisation context captured when RunWorkerAsync is called, which is the UI
            // thread when Read is called from there.
            GetSystemModeSettings.DoWork += GetSystemModeSettings_DoWork;
            GetSystemModeSettings.RunWorkerCompleted += GetSystemModeSettings_RunWorkerCompleted;



            // Every handler below sets one of these markers. They are created before the
            // subscriptions, so no handler can find its marker null.
            UpdateOutputSense = new UpdateOutputSense();
            UpdatePolarityState = new UpdatePolarityState();
            UpdateIsolationPolRelay = new UpdateIsolationPolRelay();
            UpdateVoltExtRefMode = new UpdateVoltExtRefMode();
            UpdateVoltExtRefSource = new UpdateVoltExtRefSource();
            UpdateCurrExtRefSource = new UpdateCurrExtRefSource();
            UpdateCurrExtRefMode = new UpdateCurrExtRefMode();
            UpdateRemoteInhibitMode = new UpdateRemoteInhibitMode();
            UpdateRemoteInhibitType = new UpdateRemoteInhibitType();
            UpdateRemoteInhibitState = new UpdateRemoteInhibitState();
            UpdateOVPExtRefMode = new UpdateOVPExtRefMode();
            UpdateSlewType = new UpdateSlewType();
            UpdateSlewMode = new UpdateSlewMode();
            UpdateParallelOperatingMode = new UpdateParallelOperatingMode();

            // Each handler is removed before it is added, so this instance holds at most one
            // subscription per handler on each object.
            SelectedDevice.Module.VoltMeasSamples.PropertyChanged -= VoltMeasSamples_PropertyChanged;
            SelectedDevice.Module.CurrMeasSamples.PropertyChanged -= CurrMeasSamples_PropertyChanged;

            // ExtRef's own PropertyChanged carries the choice settings (voltage and current
            // reference mode and source, OVP mode) and is routed to
            // VoltExtRefSource_PropertyChanged. The three full-scale values each raise the event
            // on their own object.
            SelectedDevice.Module.ExtRef.PropertyChanged -= VoltExtRefSource_PropertyChanged;
            SelectedDevice.Module.ExtRef.ExtVoltFsc.PropertyChanged -= ExtVoltFsc_PropertyChanged;
            SelectedDevice.Module.ExtRef.ExtCurrFsc.PropertyChanged -= ExtCurrFsc_PropertyChanged;

            SelectedDevice.Module.ExtRef.ExtOvpFsc.PropertyChanged -= ExtOvpFsc_PropertyChanged;

            // The module's own PropertyChanged delivers selection changes for output sense, remote
            // inhibit, polarity, isolation relay, slew mode, slew type and parallel mode.
            // ConfigModule_PropertyChanged dispatches them by property name.
            SelectedDevice.Module.PropertyChanged -= ConfigModule_PropertyChanged;
            SelectedDevice.Module.VoltSlew.PropertyChanged -= VoltSlew_PropertyChanged;
            SelectedDevice.Module.CurrSlew.PropertyChanged -= CurrSlew_PropertyChanged;
            SelectedDevice.Module.PowerSlew.PropertyChanged -= PowerSlew_PropertyChanged;


            // The four rise and fall controls share SlewCommand. Each handler writes the whole
            // pair but reads back only its own half.
            SelectedDevice.Module.RaisingSlewRate.PropertyChanged -= RaisingSlewRate_PropertyChanged;
            SelectedDevice.Module.FallingSlewRate.PropertyChanged -= FallingSlewRate_PropertyChanged;
            SelectedDevice.Module.RaisingSlewTime.PropertyChanged -= RaisingSlewTime_PropertyChanged;
            SelectedDevice.Module.FallingSlewTime.PropertyChanged -= FallingSlewTime_PropertyChanged;





            // From here on, every change to these values reaches a handler, whether it comes from
            // the UI or from code. Code that assigns a value taken from a device reply raises
            // IsJustRead first, so the handler does not send that value back.
            SelectedDevice.Module.VoltMeasSamples.PropertyChanged += VoltMeasSamples_PropertyChanged;
            SelectedDevice.Module.CurrMeasSamples.PropertyChanged += CurrMeasSamples_PropertyChanged;



            SelectedDevice.Module.ExtRef.PropertyChanged += VoltExtRefSource_PropertyChanged;
            SelectedDevice.Module.ExtRef.ExtVoltFsc.PropertyChanged += ExtVoltFsc_PropertyChanged;
            SelectedDevice.Module.ExtRef.ExtCurrFsc.PropertyChanged += ExtCurrFsc_PropertyChanged;

            SelectedDevice.Module.ExtRef.ExtOvpFsc.PropertyChanged += ExtOvpFsc_PropertyChanged;

            SelectedDevice.Module.PropertyChanged += ConfigModule_PropertyChanged;
            SelectedDevice.Module.VoltSlew.PropertyChanged += VoltSlew_PropertyChanged;
            SelectedDevice.Module.CurrSlew.PropertyChanged += CurrSlew_PropertyChanged;
            SelectedDevice.Module.PowerSlew.PropertyChanged += PowerSlew_PropertyChanged;


            SelectedDevice.Module.RaisingSlewRate.PropertyChanged += RaisingSlewRate_PropertyChanged;
            SelectedDevice.Module.FallingSlewRate.PropertyChanged += FallingSlewRate_PropertyChanged;
            SelectedDevice.Module.RaisingSlewTime.PropertyChanged += RaisingSlewTime_PropertyChanged;
            SelectedDevice.Module.FallingSlewTime.PropertyChanged += FallingSlewTime_PropertyChanged;




        }
        /// <summary>
        /// Consumes the slew mode marker. The marker is cleared before the query, so a failed read
        /// is logged once and not retried on the next call. IsJustRead is raised on the current
        /// selection around UpdateValue, so reselecting the entry does not send the mode to the
        /// device again.
        /// </summary>
        public void SlewModeUIUpdate()
        {
            if (UpdateSlewMode.Update)
            {
                try
                {
                    UpdateSlewMode.Update = false;
                    // Uses the SlewModeCommand set by the last CommonReadConfigurationSettings, so
                    // the query follows the current voltage, current or power family.
                    string _response = ReadValue.ReadString(SelectedDevice, SlewModeCommand);
                    SelectedDevice.Module.SlewMode.IsJustRead = true;
                    UpdateValue(_response, SlewModeCommand);
                    SelectedDevice.Module.SlewMode.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Slew Mode Property Changed - " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Same consume-then-read pattern for slew type. UpdateValue's slew-type branch also
        /// re-reads the min/max limits and the rising/falling pair, so this one call refreshes the
        /// whole slew section.
        /// </summary>
        public void SlewTypeUIUpdate()
        {
            if (UpdateSlewType.Update)
            {
                try
                {
                    UpdateSlewType.Update = false;
                    string _response = ReadValue.ReadString(SelectedDevice, Slewtypecommand);
                    SelectedDevice.Module.SlewType.IsJustRead = true;
                    UpdateValue(_response, Slewtypecommand);
                    SelectedDevice.Module.SlewType.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While OVP Reference Mode Property Changed - " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Writes the selected slew type, then rebuilds the slew state from the device. It reads
        /// the type back, reselects it, and loads the limits and the rising/falling pair for that
        /// type. Nothing happens unless the selection has a name and its IsJustRead is down. Any
        /// exception ends the method without a log entry, and the finally block still lowers
        /// IsJustRead on whatever entry is selected at that point.
        /// </summary>
        public void OnSlewTypeChanged()
        {
            try
            {
                if (SelectedDevice.Module.SlewType.IsJustRead == false && SelectedDevice.Module.SlewType.Name != null)
                {
                    // This default is kept when the reply, trimmed and upper-cased, is neither
                    // SLEWRATE nor SLEWTIME, so an unexpected reply selects the slew-rate entry.
                    var slewType = SlewTypeEnum.SLEWRATE;
                    // if is demo device, send name else mode
                    if (SelectedDevice.IsDemoDevice)
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(Slewtypecommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.SlewType.ModeEnum.ToString()); // send name
                    else
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(Slewtypecommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(SlewTypeEnum), SelectedDevice.Module.SlewType.ModeEnum.ToString())).ToString());// send mode

                    // Example: a reply of " slewtime " becomes SLEWTIME and selects the slew-time
                    // entry. A reply of "RATE" matches neither test and keeps SLEWRATE.
                    var ReadSlewType = ReadValue.ReadString(SelectedDevice, Slewtypecommand);
                    if (ReadSlewType.ToUpper().Trim() == "SLEWRATE")
                    {
                        slewType = SlewTypeEnum.SLEWRATE;
                    }
                    else if (ReadSlewType.ToUpper().Trim() == "SLEWTIME")
                    {
                        slewType = SlewTypeEnum.SLEWTIME;
                    }
                    // Every entry gets IsJustRead raised before the assignment, so the module's
                    // SlewType change does not make ConfigModule_PropertyChanged write the type a
                    // second time.
                    SelectedDevice.Module.SlewType.IsJustRead = true;
                    SelectedDevice.Module.SlewTypes.ForEach(X => { X.IsJustRead = true; });
                    // Precondition: SlewTypes holds an entry for the chosen enum. Otherwise
                    // FirstOrDefault yields null, the next line throws, and the finally block runs
                    // against a null selection.
                    SelectedDevice.Module.SlewType = SelectedDevice.Module.SlewTypes.FirstOrDefault(x => x.ModeEnum == slewType);
                    SelectedDevice.Module.SlewTypes.FirstOrDefault(x => x.ModeEnum == slewType).IsJustRead = false;
                    SelectedDevice.Module.SlewType.IsJustRead = false;

                    if (SelectedDevice.Module.SlewType.ModeEnum == SlewTypeEnum.SLEWRATE)
                    {
                        // The rising and falling controls share one min/max pair. The limits are
                        // set before the values, so each value is assigned inside its new range.
                        double SlewRateMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                        double SlewRateMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                        SelectedDevice.Module.FallingSlewRate.MaxValue = SlewRateMax;
                        SelectedDevice.Module.FallingSlewRate.MinValue = SlewRateMin;
                        SelectedDevice.Module.RaisingSlewRate.MaxValue = SlewRateMax;
                        SelectedDevice.Module.RaisingSlewRate.MinValue = SlewRateMin;

                        // Example: a reply of "0.5,2" gives rising 0.5 and falling 2. A reply with
                        // no comma throws at index 1, and control leaves through the catch.
                        var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        // Raised before each assignment so that the slew-rate handler skips its
                        // write. That handler lowers the flag again when the change event arrives.
                        SelectedDevice.Module.RaisingSlewRate.IsJustRead = true;
                        SelectedDevice.Module.RaisingSlewRate.Value = Convert.ToDouble(resp.Split(",")[0]);
                        SelectedDevice.Module.FallingSlewRate.IsJustRead = true;
                        SelectedDevice.Module.FallingSlewRate.Value = Convert.ToDouble(resp.Split(",")[1]);

                    }
                    else if (SelectedDevice.Module.SlewType.ModeEnum == SlewTypeEnum.SLEWTIME)
                    {
                        // The slew-time controls use the same SlewrateMax and SlewrateMin queries
                        // as slew rate. Those fields hold whichever commands the current family
                        // uses.
                        double SlewRateMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                        double SlewRateMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                        SelectedDevice.Module.FallingSlewTime.MaxValue = SlewRateMax;
                        SelectedDevice.Module.FallingSlewTime.MinValue = SlewRateMin;
                        SelectedDevice.Module.RaisingSlewTime.MaxValue = SlewRateMax;
                        SelectedDevice.Module.RaisingSlewTime.MinValue = SlewRateMin;

                        // Same pair layout as the rate branch: index 0 goes to rising time and
                        // index 1 to falling time.
                        var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);

                        SelectedDevice.Module.RaisingSlewTime.IsJustRead = true;
                        SelectedDevice.Module.RaisingSlewTime.Value = Convert.ToDouble(resp.Split(",")[0]);
                        SelectedDevice.Module.FallingSlewTime.IsJustRead = true;
                        SelectedDevice.Module.FallingSlewTime.Value = Convert.ToDouble(resp.Split(",")[1]);
                    }

           

                }
                // Lowers the flag on the normal path. The finally block repeats this, so an
                // exception cannot leave the selection muted.
                SelectedDevice.Module.SlewType.IsJustRead = false;
            }
            catch
            {

            }
            finally
            {
                SelectedDevice.Module.SlewType.IsJustRead = false;
            }
        }

        /// <summary>
        /// Handles ExtRef's choice properties. For each property name it maps the new selection to
        /// a SCPI keyword, writes it, and raises the matching read-back marker. Nothing is written
        /// while that selection's IsJustRead flag is up. Exceptions from any branch are logged
        /// under one message text.
        /// </summary>
        private void VoltExtRefSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "VoltExtRefSource")
                {
                    if (SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead == false)
                    {
                        // Only Volt is sent as VOLT; every other source goes out as CURR.
                        // Likewise, in the mode branches below, only Int is sent as INT and
                        // everything else as EXT.
                        string _response = SelectedDevice.Module.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Volt ? "VOLT" : "CURR";
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtVoltageRefSource, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + _response);
                        // VoltExtRefSourceUIUpdate reads the source back and reloads the voltage
                        // full-scale value with the command that fits the new source.
                        UpdateVoltExtRefSource.Update = true;
                    }
                }
                else if (e.PropertyName == "VoltExtRefMode")
                {
                    if (SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead == false)
                    {
                        string _response = SelectedDevice.Module.ExtRef.VoltExtRefMode.ModeEnum == ExtRefModeEnum.Int ? "INT" : "EXT";
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtVoltageRefMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + _response);
                        // VoltExtRefModesUIUpdate reads the mode back and, when it reads EXT, also
                        // refreshes the source and full-scale value.
                        UpdateVoltExtRefMode.Update = true;
                    }

                }

                else if (e.PropertyName == "CurrExtRefMode")
                {
                    if (SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead == false)
                    {
                        string _response = SelectedDevice.Module.ExtRef.CurrExtRefMode.ModeEnum == ExtRefModeEnum.Int ? "INT" : "EXT";
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtCurrRefMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + _response);
                        // CurrExtRefModeUIUpdate reads the mode back. When it reads EXT outside
                        // SOURCE operating mode, it also restricts which current sources are
                        // applicable.
                        UpdateCurrExtRefMode.Update = true;
                    }
                }
                else if (e.PropertyName == "CurrExtRefSource")
                {
                    if (SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead == false)
                    {
                        string _response = SelectedDevice.Module.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Volt ? "VOLT" : "CURR";
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtCurrentRefSource, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + _response);
                        // CurrExtRefSourceUIUpdate reloads the current full-scale value with the
                        // command that matches the selected source.
                        UpdateCurrExtRefSource.Update = true;
                    }
                }


                // The OVP branch is a separate if, not part of the else-if chain. Since the
                // property names differ, at most one branch runs per event either way. OVP
                // programming mode is written with the VoltProtProgMode command.
                if (e.PropertyName == "OVPExtRefMode")
                {
                    if (SelectedDevice != null && SelectedDevice.Module.ExtRef.OVPExtRefMode.IsJustRead == false)
                    {
                        string _response = SelectedDevice.Module.ExtRef.OVPExtRefMode.ModeEnum == ExtRefModeEnum.Int ? "INT" : "EXT";
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.VoltProtProgMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + _response);
                        UpdateOVPExtRefMode.Update = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Reference Source Property Changed - " + ex.Message);
            }
        }

        private void UpdateValue(double response, CommandNames command)
        {

        }
        /// <summary>
        /// Applies one device reply to the module. The command picks the branch, the reply is
        /// mapped to an enum, and the list entry holding that enum becomes the selection. Each
        /// branch raises IsJustRead around the assignment, so the change handlers do not write the
        /// value straight back. Every branch starts from the defaults below, so an unrecognised
        /// reply selects the default entry: Volt, Int, LIVE, ACTIVESOURCE, LOW, NORMAL, DISABLE,
        /// LOCAL or MaxPower.
        /// </summary>
        private void UpdateValue(string response, CommandNames command)
        {
            RemoteInhibitModeEnum remoteMode = RemoteInhibitModeEnum.LIVE;
            RemoteInhibitTypeEnum remoteType = RemoteInhibitTypeEnum.ACTIVESOURCE;
            RemoteInhibitStateEnum remoteState = RemoteInhibitStateEnum.LOW;
            PolarityEnum polrelay = PolarityEnum.NORMAL;
            IsolationRelayEnum isolationrelay = IsolationRelayEnum.DISABLE;
            OutputSenseEnum sense = OutputSenseEnum.LOCAL;
            ExtRefModeEnum ExtRef = ExtRefModeEnum.Int;
            ExtRefSourceEnum ExtRefSource = ExtRefSourceEnum.Volt;
            ParallelOperatingModeEnum parOperMode = ParallelOperatingModeEnum.MaxPower;

            // Replies are trimmed and upper-cased, so " curr" and "Curr" both select Curr, and any
            // other text keeps Volt.
            if (command == CommandNames.ExtVoltageRefSource)
            {
                if (response.ToUpper().Trim() == "VOLT")
                {
                    ExtRefSource = ExtRefSourceEnum.Volt;
                }
                else if (response.ToUpper().Trim() == "CURR")
                {
                    ExtRefSource = ExtRefSourceEnum.Curr;
                }

                // The old and new selections both get IsJustRead raised before the swap. Then all
                // non-matching entries are lowered, and the new selection last. Precondition: the
                // list holds an entry for ExtRefSource; otherwise FirstOrDefault returns null and
                // the dereference throws to the caller.
                SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefSources.FirstOrDefault(x => x.ModeEnum == ExtRefSource).IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefSource = SelectedDevice.Module.ExtRef.VoltExtRefSources.FirstOrDefault(x => x.ModeEnum == ExtRefSource);
                SelectedDevice.Module.ExtRef.VoltExtRefSources.Where(x => x.ModeEnum != ExtRefSource).ToList().ForEach(x => x.IsJustRead = false);
                SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = false;

            }
            // Example: "EXT" or " ext" selects Ext. Any other text, including a numeric "0" or
            // "1", selects Int.
            if (command == CommandNames.ExtVoltageRefMode)
            {
                ExtRef = ExtRefModeEnum.Int;

                if (response.ToUpper().Trim() == "INT")
                {
                    ExtRef = ExtRefModeEnum.Int;
                }
                else if (response.ToUpper().Trim() == "EXT")
                {
                    ExtRef = ExtRefModeEnum.Ext;
                }

                // Here the new selection is lowered before the other entries, the reverse of the
                // source branch. Both orders end with every entry in the list lowered, including
                // the previous selection.
                SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefModes.FirstOrDefault(x => x.ModeEnum == ExtRef).IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefMode = SelectedDevice.Module.ExtRef.VoltExtRefModes.FirstOrDefault(x => x.ModeEnum == ExtRef);
                SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = false;
                SelectedDevice.Module.ExtRef.VoltExtRefModes.Where(x => x.ModeEnum != ExtRef).ToList().ForEach(x => x.IsJustRead = false);
            }


            // Same VOLT/CURR mapping as the voltage source branch, applied to the current
            // reference source list.
            if (command == CommandNames.ExtCurrentRefSource)
            {
                if (response.ToUpper().Trim() == "VOLT")
                {
                    ExtRefSource = ExtRefSourceEnum.Volt;
                }
                else if (response.ToUpper().Trim() == "CURR")
                {
                    ExtRefSource = ExtRefSourceEnum.Curr;
                }

                SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefSources.FirstOrDefault(x => x.ModeEnum == ExtRefSource).IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefSource = SelectedDevice.Module.ExtRef.CurrExtRefSources.FirstOrDefault(x => x.ModeEnum == ExtRefSource);
                SelectedDevice.Module.ExtRef.CurrExtRefSources.Where(x => x.ModeEnum != ExtRefSource).ToList().ForEach(x => x.IsJustRead = false);
                SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = false;
            }

            // ExtRef still holds its Int default here, because only this branch runs for the
            // ExtCurrRefMode command. A reply that is neither INT nor EXT therefore selects Int.
            if (command == CommandNames.ExtCurrRefMode)
            {
                if (response.ToUpper().Trim() == "INT")
                {
                    ExtRef = ExtRefModeEnum.Int;
                }
                else if (response.ToUpper().Trim() == "EXT")
                {
                    ExtRef = ExtRefModeEnum.Ext;
                }

                SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefModes.FirstOrDefault(x => x.ModeEnum == ExtRef).IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefMode = SelectedDevice.Module.ExtRef.CurrExtRefModes.FirstOrDefault(x => x.ModeEnum == ExtRef);
                SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = false;
                SelectedDevice.Module.ExtRef.CurrExtRefModes.Where(x => x.ModeEnum != ExtRef).ToList().ForEach(x => x.IsJustRead = false);

            }

            // Numeric and word forms are both accepted. The word test ignores case but nothing
            // trims the reply: "2" or "latching" gives LATCHING, "1" or "Live" gives LIVE, "0" or
            // "off" gives OFF, and anything else keeps LIVE.
            if (command == CommandNames.RemoteInhibitMode)
            {
                if (response == "2" || response.ToUpper() == "LATCHING")
                {
                    remoteMode = RemoteInhibitModeEnum.LATCHING;
                }
                else if (response == "1" || response.ToUpper() == "LIVE")
                {
                    remoteMode = RemoteInhibitModeEnum.LIVE;
                }
                else if (response == "0" || response.ToUpper() == "OFF")
                {
                    remoteMode = RemoteInhibitModeEnum.OFF;
                }


                SelectedDevice.Module.RemoteInhibitMode.IsJustRead = true;
                // All entries, old and new, are raised, so the reselection does not reach
                // ConfigModule_PropertyChanged as a user change. Then all of them are lowered.
                SelectedDevice.Module.RemoteInhibitModes.ForEach(x => { x.IsJustRead = true; });
                SelectedDevice.Module.RemoteInhibitMode = SelectedDevice.Module.RemoteInhibitModes.FirstOrDefault(x => x.ModeEnum == remoteMode);
                SelectedDevice.Module.RemoteInhibitModes.ForEach(x => { x.IsJustRead = false; });
                SelectedDevice.Module.RemoteInhibitMode.IsJustRead = false;
            }

            // "1" or "ACTIVE SOURCE" gives ACTIVESOURCE, and "0" or "CONTACT CLOSURE" gives
            // CONTACTCLOSURE. The word forms must contain the space, so "ACTIVESOURCE" without it
            // keeps the default.
            if (command == CommandNames.RemoteInhibitType)
            {
                if (response == "1" || response.ToUpper() == "ACTIVE SOURCE")
                {
                    remoteType = RemoteInhibitTypeEnum.ACTIVESOURCE;
                }
                else if (response == "0" || response.ToUpper() == "CONTACT CLOSURE")
                {
                    remoteType = RemoteInhibitTypeEnum.CONTACTCLOSURE;
                }

                SelectedDevice.Module.RemoteInhibitTypes.ForEach(x => { x.IsJustRead = true; });
                SelectedDevice.Module.RemoteInhibitType = SelectedDevice.Module.RemoteInhibitTypes.FirstOrDefault(x => x.ModeEnum == remoteType);
                SelectedDevice.Module.RemoteInhibitTypes.ForEach(x => { x.IsJustRead = false; });
                SelectedDevice.Module.RemoteInhibitType.IsJustRead = false;

                // The chosen type decides which inhibit states can be picked: HIGH and LOW for an
                // active source, OPEN and CLOSE otherwise. This applicability is set here, before
                // any state reply is parsed, which is why the readers in this class query the type
                // before the state.
                if (SelectedDevice.Module.RemoteInhibitType.ModeEnum == RemoteInhibitTypeEnum.ACTIVESOURCE)
                {
                    SelectedDevice.Module.RemoteInhibitStates.ForEach(x =>
                    {
                        if (x.ModeEnum == RemoteInhibitStateEnum.HIGH || x.ModeEnum == RemoteInhibitStateEnum.LOW)
                            x.IsApplicable = true;
                        else
                            x.IsApplicable = false;

                    });
                }
                else
                {
                    SelectedDevice.Module.RemoteInhibitStates.ForEach(x =>
                    {
                        if (x.ModeEnum == RemoteInhibitStateEnum.OPEN || x.ModeEnum == RemoteInhibitStateEnum.CLOSE)
                            x.IsApplicable = true;
                        else
                            x.IsApplicable = false;

                    });
                }

            }

            // The same reply means different states depending on the type already selected. With
            // an active source, "1" or text containing HIGH gives HIGH, and "0" or text containing
            // LOW gives LOW. With contact closure, "1" or CLOSE gives CLOSE, and "0" or OPEN gives
            // OPEN.
            if (command == CommandNames.RemoteInhibitState)
            {
                if (SelectedDevice.Module.RemoteInhibitType.ModeEnum == RemoteInhibitTypeEnum.ACTIVESOURCE)
                {
                    // HIGH is tested before LOW, so a reply containing both words selects HIGH.
                    // Contains also matches longer words, so "HIGHLEVEL" counts as HIGH.
                    if (response == "1" || response.ToUpper().Contains("HIGH"))
                    {
                        remoteState = RemoteInhibitStateEnum.HIGH;
                    }
                    else if (response == "0" || response.ToUpper().Contains("LOW"))
                    {
                        remoteState = RemoteInhibitStateEnum.LOW;
                    }
                }
                else
                {
                    if (response == "1" || response.ToUpper().Contains("CLOSE"))
                    {
                        remoteState = RemoteInhibitStateEnum.CLOSE;
                    }
                    else if (response == "0" || response.ToUpper().Contains("OPEN"))
                    {
                        remoteState = RemoteInhibitStateEnum.OPEN;
                    }
                }

                SelectedDevice.Module.RemoteInhibitState.IsJustRead = true;
                SelectedDevice.Module.RemoteInhibitStates.ForEach(x => { x.IsJustRead = true; });
                SelectedDevice.Module.RemoteInhibitState = SelectedDevice.Module.RemoteInhibitStates.FirstOrDefault(x => x.ModeEnum == remoteState);
                SelectedDevice.Module.RemoteInhibitStates.ForEach(x => { x.IsJustRead = false; });
                SelectedDevice.Module.RemoteInhibitState.IsJustRead = false;
            }

            // Matching uses Contains on the trimmed, upper-cased reply. Anything containing NORM
            // gives NORMAL, anything containing INVE, such as INVERT or INVERTED, gives INVERT,
            // and any other text keeps NORMAL.
            if (command == CommandNames.PolarityRelay)
            {
                polrelay = PolarityEnum.NORMAL;
                if (response.ToUpper().Trim().Contains("NORM"))
                {
                    polrelay = PolarityEnum.NORMAL;
                }
                else if (response.ToUpper().Trim().Contains("INVE"))
                {
                    polrelay = PolarityEnum.INVERT;
                }

                SelectedDevice.Module.PolarityState.IsJustRead = true;
                SelectedDevice.Module.PolarityStates.FirstOrDefault(x => x.ModeEnum == polrelay).IsJustRead = true;
                SelectedDevice.Module.PolarityState = SelectedDevice.Module.PolarityStates.FirstOrDefault(x => x.ModeEnum == polrelay);
                SelectedDevice.Module.PolarityState.IsJustRead = false;

            }

            // "0" or text containing DISABLE gives DISABLE, and "1" or text containing ENABLE
            // gives ENABLE. DISABLE is tested first, and any other reply keeps DISABLE.
            if (command == CommandNames.IsolationRelay)
            {
                if (response == "0" || response.ToUpper().Trim().Contains("DISABLE"))
                {
                    isolationrelay = IsolationRelayEnum.DISABLE;
                }
                else if (response == "1" || response.ToUpper().Trim().Contains("ENABLE"))
                {
                    isolationrelay = IsolationRelayEnum.ENABLE;
                }

                // The previous selection is kept because IsJustRead is raised on it before the
                // swap. After the swap only the new entry is reachable through IsolationRelay, so
                // the saved reference is what lets the old entry's flag be lowered at the end.
                var previousIsolationRelay = SelectedDevice.Module.IsolationRelay;
                SelectedDevice.Module.IsolationRelay.IsJustRead = true;
                SelectedDevice.Module.IsolationRelayList.FirstOrDefault(x => x.ModeEnum == isolationrelay).IsJustRead = true;
                SelectedDevice.Module.IsolationRelay = SelectedDevice.Module.IsolationRelayList.FirstOrDefault(x => x.ModeEnum == isolationrelay);
                SelectedDevice.Module.IsolationRelayList.FirstOrDefault(x => x.ModeEnum == isolationrelay).IsJustRead = false;
                SelectedDevice.Module.IsolationRelay.IsJustRead = false;
                previousIsolationRelay.IsJustRead = false;
            }
            // Exact matches on the untrimmed reply, ignoring case: "0", "LOCAL" or "OFF" gives
            // LOCAL, and "1", "REMOTE" or "ON" gives REMOTE. This mirrors
            // ConfigModule_PropertyChanged, which sends OFF and ON.
            if (command == CommandNames.OutputSense)
            {
                if (response == "0" || response.ToUpper() == "LOCAL" || response.ToUpper() == "OFF")
                {
                    sense = OutputSenseEnum.LOCAL;
                }
                else if (response == "1" || response.ToUpper() == "REMOTE" || response.ToUpper() == "ON")
                {
                    sense = OutputSenseEnum.REMOTE;
                }

                SelectedDevice.Module.OutputSense.IsJustRead = true;
                SelectedDevice.Module.OutputSenses.ForEach(x => { x.IsJustRead = true; });
                SelectedDevice.Module.OutputSense = SelectedDevice.Module.OutputSenses.FirstOrDefault(x => x.ModeEnum == sense);
                SelectedDevice.Module.OutputSenses.ForEach(x => { x.IsJustRead = false; });
                SelectedDevice.Module.OutputSense.IsJustRead = false;
            }
            // Same INT/EXT mapping as the voltage reference mode, applied to the OVP programming
            // mode list.
            if (command == CommandNames.VoltProtProgMode)
            {
                ExtRef = ExtRefModeEnum.Int;

                if (response.ToUpper().Trim() == "INT")
                {
                    ExtRef = ExtRefModeEnum.Int;
                }
                else if (response.ToUpper().Trim() == "EXT")
                {
                    ExtRef = ExtRefModeEnum.Ext;
                }

                SelectedDevice.Module.ExtRef.OVPExtRefMode.IsJustRead = true;
                SelectedDevice.Module.ExtRef.OVPExtRefModes.FirstOrDefault(x => x.ModeEnum == ExtRef).IsJustRead = true;
                SelectedDevice.Module.ExtRef.OVPExtRefMode = SelectedDevice.Module.ExtRef.OVPExtRefModes.FirstOrDefault(x => x.ModeEnum == ExtRef);
                SelectedDevice.Module.ExtRef.OVPExtRefMode.IsJustRead = false;
                SelectedDevice.Module.ExtRef.OVPExtRefModes.Where(x => x.ModeEnum != ExtRef).ToList().ForEach(x => x.IsJustRead = false);
            }
            // The command is compared with the field for the current slew family rather than a
            // fixed command, so a slew-type reply is handled whichever family
            // CommonReadConfigurationSettings chose. The reply is matched to an enum name ignoring
            // case, so "slewrate" selects SLEWRATE. With no match SlewType becomes null, and the
            // type check below throws to the caller.
            if (command == slewtypecommand)
            {

                // Raising every entry before the assignment keeps ConfigModule_PropertyChanged
                // from writing the type back. All entries are lowered once the selection has been
                // made.
                SelectedDevice.Module.SlewTypes.ForEach(X => { X.IsJustRead = true; });
                SelectedDevice.Module.SlewType = SelectedDevice.Module.SlewTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == response.ToLowerInvariant());
                SelectedDevice.Module.SlewTypes.ForEach(X => { X.IsJustRead = false; });

                // Once the type is set, the limits and the rising/falling pair for that type are
                // read. This is the same sequence OnSlewTypeChanged runs after its write.
                if (SelectedDevice.Module.SlewType.ModeEnum == SlewTypeEnum.SLEWRATE)
                {
                    double SlewRateMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                    double SlewRateMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                    SelectedDevice.Module.FallingSlewRate.MaxValue = SlewRateMax;
                    SelectedDevice.Module.FallingSlewRate.MinValue = SlewRateMin;
                    SelectedDevice.Module.RaisingSlewRate.MaxValue = SlewRateMax;
                    SelectedDevice.Module.RaisingSlewRate.MinValue = SlewRateMin;

                    // Example: a reply of "1.2,0.8" sets rising 1.2 and falling 0.8. Each value's
                    // flag is raised first, so the slew handlers skip their writes and lower the
                    // flag.
                    var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                    SelectedDevice.Module.RaisingSlewRate.IsJustRead = true;
                    SelectedDevice.Module.RaisingSlewRate.Value = Convert.ToDouble(resp.Split(",")[0]);
                    SelectedDevice.Module.FallingSlewRate.IsJustRead = true;
                    SelectedDevice.Module.FallingSlewRate.Value = Convert.ToDouble(resp.Split(",")[1]);
                }
                else if (SelectedDevice.Module.SlewType.ModeEnum == SlewTypeEnum.SLEWTIME)
                {
                    double SlewRateMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                    double SlewRateMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                    SelectedDevice.Module.FallingSlewTime.MaxValue = SlewRateMax;
                    SelectedDevice.Module.FallingSlewTime.MinValue = SlewRateMin;
                    SelectedDevice.Module.RaisingSlewTime.MaxValue = SlewRateMax;
                    SelectedDevice.Module.RaisingSlewTime.MinValue = SlewRateMin;

                    var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                    SelectedDevice.Module.RaisingSlewTime.IsJustRead = true;
                    SelectedDevice.Module.RaisingSlewTime.Value = Convert.ToDouble(resp.Split(",")[0]);
                    SelectedDevice.Module.FallingSlewTime.IsJustRead = true;
                    SelectedDevice.Module.FallingSlewTime.Value = Convert.ToDouble(resp.Split(",")[1]);
                }



            }
            // Selects the slew mode by enum name ignoring case, then re-reads the limits and the
            // rising/falling pair. It uses the SlewType already on the module, because this branch
            // does not read the type.
            if (command == SlewModeCommand)
            {
                SelectedDevice.Module.SlewModes.ForEach(X => { X.IsJustRead = true; });
                SelectedDevice.Module.SlewMode = SelectedDevice.Module.SlewModes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == response.ToLowerInvariant());
                SelectedDevice.Module.SlewModes.ForEach(X => { X.IsJustRead = false; });

                if (SelectedDevice.Module.SlewType.ModeEnum == SlewTypeEnum.SLEWRATE)
                {
                    double SlewRateMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                    double SlewRateMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                    SelectedDevice.Module.FallingSlewRate.MaxValue = SlewRateMax;
                    SelectedDevice.Module.FallingSlewRate.MinValue = SlewRateMin;
                    SelectedDevice.Module.RaisingSlewRate.MaxValue = SlewRateMax;
                    SelectedDevice.Module.RaisingSlewRate.MinValue = SlewRateMin;

                    var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                    SelectedDevice.Module.RaisingSlewRate.IsJustRead = true;
                    SelectedDevice.Module.RaisingSlewRate.Value = Convert.ToDouble(resp.Split(",")[0]);
                    SelectedDevice.Module.FallingSlewRate.IsJustRead = true;
                    SelectedDevice.Module.FallingSlewRate.Value = Convert.ToDouble(resp.Split(",")[1]);
                }
                else if (SelectedDevice.Module.SlewType.ModeEnum == SlewTypeEnum.SLEWTIME)
                {
                    double SlewRateMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                    double SlewRateMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                    SelectedDevice.Module.FallingSlewTime.MaxValue = SlewRateMax;
                    SelectedDevice.Module.FallingSlewTime.MinValue = SlewRateMin;
                    SelectedDevice.Module.RaisingSlewTime.MaxValue = SlewRateMax;
                    SelectedDevice.Module.RaisingSlewTime.MinValue = SlewRateMin;

                    var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                    SelectedDevice.Module.RaisingSlewTime.IsJustRead = true;
                    SelectedDevice.Module.RaisingSlewTime.Value = Convert.ToDouble(resp.Split(",")[0]);
                    SelectedDevice.Module.FallingSlewTime.IsJustRead = true;
                    SelectedDevice.Module.FallingSlewTime.Value = Convert.ToDouble(resp.Split(",")[1]);
                }



            }


            // "0", "MAXPOWER" or "MAX POWER" (case ignored, no trim) gives MaxPower, and "1",
            // "MAXCURRENT" or "MAX CURRENT" gives MaxCurrent. Any other reply keeps MaxPower.
            if (command == CommandNames.SystemParallelMode)
            {
                if (response == "0" || response.ToUpper() == "MAXPOWER" || response.ToUpper() == "MAX POWER")
                {
                    parOperMode = ParallelOperatingModeEnum.MaxPower;
                }
                else if (response == "1" || response.ToUpper() == "MAXCURRENT" || response.ToUpper() == "MAX CURRENT")
                {
                    parOperMode = ParallelOperatingModeEnum.MaxCurrent;
                }

                // Raising every entry around the assignment stops ConfigModule_PropertyChanged
                // from writing the mode back to the device.
                SelectedDevice.Module.ParOperModes.ForEach(x => { x.IsJustRead = true; });
                SelectedDevice.Module.ParallelOperatingMode = SelectedDevice.Module.ParOperModes.FirstOrDefault(x => x.ModeEnum == parOperMode);
                SelectedDevice.Module.ParOperModes.ForEach(x => { x.IsJustRead = false; });
            }
        }




        #region SettingChanges
        /// <summary>
        /// Writes the current measurement sample count in invariant culture, then reads the
        /// device's value back into the same property with IsJustRead raised. The nested change
        /// event then returns without writing. The final line lowers the flag on every path, which
        /// also consumes a flag that a reader raised before assigning a value.
        /// </summary>
        private void CurrMeasSamples_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!SelectedDevice.Module.CurrMeasSamples.IsJustRead)
            {
                try
                {

                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.MeasSamplesCurr, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.CurrMeasSamples.Value.ToString(CultureInfo.InvariantCulture));

                    SelectedDevice.Module.CurrMeasSamples.IsJustRead = true;
                    // The reassignment re-enters this handler if the model raises the event. With
                    // the flag up, that inner call skips the write and lowers the flag.
                    SelectedDevice.Module.CurrMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasSamplesCurr);

                    SelectedDevice.Module.CurrMeasSamples.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Current Measurement Samples Property Changed - " + ex.Message);
                }
            }

            SelectedDevice.Module.CurrMeasSamples.IsJustRead = false;


        }

        /// <summary>
        /// Same write-then-read-back as the current samples handler, but only for Value changes.
        /// When a reader has raised IsJustRead before assigning, no write is sent and the flag is
        /// lowered after the event, so one raise suppresses exactly one change.
        /// </summary>
        private void VoltMeasSamples_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.VoltMeasSamples.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.MeasSamplesVolt, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.VoltMeasSamples.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.VoltMeasSamples.IsJustRead = true;
                        SelectedDevice.Module.VoltMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasSamplesVolt);
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Measurement Samples Mode Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.VoltMeasSamples.IsJustRead = false;
            }



        }
        /// <summary>
        /// The set command carries both halves of the slew pair, each formatted with five decimals
        /// in invariant culture. For example, rising 1.5 and falling 2 go out as "1.50000,2.00000".
        /// The handler then reads the pair and stores only index 0 back into the rising control.
        /// </summary>
        private void RaisingSlewRate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.RaisingSlewRate.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.RaisingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.FallingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture));

                        SelectedDevice.Module.RaisingSlewRate.IsJustRead = true;
                        var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        SelectedDevice.Module.RaisingSlewRate.Value = Convert.ToDouble(resp.Split(",")[0]);

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.RaisingSlewRate.IsJustRead = false;
            }



        }
        /// <summary>
        /// Sends the same pair as the rising handler, using the falling control's new value. Only
        /// index 1 of the reply is stored back, into the falling control.
        /// </summary>
        private void FallingSlewRate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.FallingSlewRate.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.RaisingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.FallingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture));

                        SelectedDevice.Module.FallingSlewRate.IsJustRead = true;
                        var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        SelectedDevice.Module.FallingSlewRate.Value = Convert.ToDouble(resp.Split(",")[1]);

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.FallingSlewRate.IsJustRead = false;
            }



        }

        /// <summary>
        /// Same pair write for slew time, but the values use the default invariant format rather
        /// than five fixed decimals. For example, 10 and 2.5 go out as "10,2.5". Only index 0 is
        /// read back.
        /// </summary>
        private void RaisingSlewTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.RaisingSlewTime.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.RaisingSlewTime.Value.ToString(CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.FallingSlewTime.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.RaisingSlewTime.IsJustRead = true;
                        var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        SelectedDevice.Module.RaisingSlewTime.Value = Convert.ToDouble(resp.Split(",")[0]);

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.RaisingSlewTime.IsJustRead = false;
            }



        }
        /// <summary>
        /// Writes the rise and fall time pair and stores index 1 of the reply into the falling time
        /// control.
        /// </summary>
        private void FallingSlewTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.FallingSlewTime.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.RaisingSlewTime.Value.ToString(CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.FallingSlewTime.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.FallingSlewTime.IsJustRead = true;
                        var resp = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        SelectedDevice.Module.FallingSlewTime.Value = Convert.ToDouble(resp.Split(",")[1]);
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.FallingSlewTime.IsJustRead = false;
            }



        }
        /// <summary>
        /// Single-value voltage slew written with the VoltSlewRate command and read back as a
        /// double. It does not depend on SlewCommand or the chosen slew family.
        /// </summary>
        private void VoltSlew_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.VoltSlew.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.VoltSlewRate, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.VoltSlew.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.VoltSlew.IsJustRead = true;
                        var resp = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltSlewRate);
                        SelectedDevice.Module.VoltSlew.Value = resp;

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.VoltSlew.IsJustRead = false;
            }



        }
        /// <summary>
        /// Current slew counterpart of the voltage slew handler, using the CurrentSlewRate command
        /// for both the write and the read-back.
        /// </summary>
        private void CurrSlew_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.CurrSlew.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CurrentSlewRate, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.CurrSlew.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.CurrSlew.IsJustRead = true;
                        var resp = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentSlewRate);
                        SelectedDevice.Module.CurrSlew.Value = resp;

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Current Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.CurrSlew.IsJustRead = false;
            }
        }

        /// <summary>
        /// Power slew counterpart, using the PowerSlewRate command for both the write and the
        /// read-back.
        /// </summary>
        private void PowerSlew_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PowerSlew.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PowerSlewRate, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PowerSlew.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.PowerSlew.IsJustRead = true;
                        var resp = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSlewRate);
                        SelectedDevice.Module.PowerSlew.Value = resp;

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PowerSlew.IsJustRead = false;
            }
        }
        /// <summary>
        /// The full-scale command depends on the voltage reference source: ExtVoltFscr when the
        /// source is Curr, ExtVoltFsc otherwise. The same command is used for the read-back. When
        /// the event arrives with IsJustRead up, this handler leaves the flag as it is, so code
        /// that assigns this value lowers the flag itself afterwards.
        /// </summary>
        private void ExtVoltFsc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead)
                {
                    try
                    {
                        if (SelectedDevice.Module.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtVoltFscr, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.ExtRef.ExtVoltFsc.Value.ToString(CultureInfo.InvariantCulture));

                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFscr);
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;

                        }
                        else
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtVoltFsc, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.ExtRef.ExtVoltFsc.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFsc);
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Full Scale Property Changed - " + ex.Message);
                    }
                }
            }



        }
        /// <summary>
        /// Current full-scale counterpart: ExtCurrFscr when CurrExtRefSource is Curr, ExtCurrFsc
        /// otherwise. As with the voltage version, a raised flag is left for the assigning code to
        /// lower.
        /// </summary>
        private void ExtCurrFsc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead)
                {
                    try
                    {
                        if (SelectedDevice.Module.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtCurrFscr, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.ExtRef.ExtCurrFsc.Value.ToString(CultureInfo.InvariantCulture));

                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFscr);
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                        }
                        else
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ExtCurrFsc, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.ExtRef.ExtCurrFsc.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFsc);
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Current Full Scale Property Changed - " + ex.Message);
                    }
                }

            }


        }


        /// <summary>
        /// OVP full scale uses one command, VoltProtProgFSC, for both the write and the read-back,
        /// whatever reference source is selected.
        /// </summary>
        private void ExtOvpFsc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.VoltProtProgFSC, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.ExtRef.ExtOvpFsc.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltProtProgFSC);
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = false;
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While OVP Full Scale Property Changed - " + ex.Message);
                    }
                }
            }


        }



        /// <summary>
        /// Dispatches module selection changes by property name. Each branch writes the selection
        /// unless its IsJustRead is up, then raises the marker for the matching UIUpdate. Several
        /// branches turn the enum into its integer with Enum.Parse on its own name, which yields
        /// the underlying value, so a member with value 1 is sent as "1". For isolation relay, slew
        /// mode, slew type and parallel mode, demo devices receive the enum name instead.
        /// </summary>
        private void ConfigModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "OutputSense")
                {
                    if (!SelectedDevice.Module.OutputSense.IsJustRead)
                    {


                        // LOCAL is sent as OFF and REMOTE as ON. A name that matches neither
                        // leaves the argument empty, so the command is sent with nothing after the
                        // separating space.
                        string resp = "";
                        if (SelectedDevice.Module.OutputSense.Name.ToUpper() == "LOCAL")
                        {
                            resp = "OFF";
                        }
                        else if (SelectedDevice.Module.OutputSense.Name.ToUpper() == "REMOTE")
                        {
                            resp = "ON";
                        }
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputSense, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + resp);
                        UpdateOutputSense.Update = true;
                    }
                    // Lowered on both paths, so a flag raised before the selection changed is
                    // cleared once its event has passed through.
                    SelectedDevice.Module.OutputSense.IsJustRead = false;
                }
                if (e.PropertyName == "RemoteInhibitMode" && !SelectedDevice.Module.RemoteInhibitMode.IsJustRead)
                {

                    // The mode's display Name is sent as the argument, not a number. UpdateValue
                    // accepts both the word and the digit form in the reply.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.RemoteInhibitMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.RemoteInhibitMode.Name);
                    UpdateRemoteInhibitMode.Update = true;
                }
                if (e.PropertyName == "RemoteInhibitType" && !SelectedDevice.Module.RemoteInhibitType.IsJustRead)
                {

                    // Sent as the enum's integer value for every device, demo or not.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.RemoteInhibitType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(RemoteInhibitTypeEnum), SelectedDevice.Module.RemoteInhibitType.ModeEnum.ToString())).ToString());

                    UpdateRemoteInhibitType.Update = true;
                }
                if (e.PropertyName == "RemoteInhibitState" && !SelectedDevice.Module.RemoteInhibitState.IsJustRead)
                {
                    // The integer is folded before sending: 3 becomes 1, 2 becomes 0, and other
                    // values go unchanged. For example, a state whose enum value is 3 is sent as
                    // "1". UpdateValue decodes "1" and "0" through the selected inhibit type,
                    // which is how the same digit maps back to different states.
                    var resp = (int)Enum.Parse(typeof(RemoteInhibitStateEnum), SelectedDevice.Module.RemoteInhibitState.ModeEnum.ToString());
                    if (resp == 3)
                    {
                        resp = 1;
                    }
                    if (resp == 2)
                    {
                        resp = 0;
                    }
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.RemoteInhibitState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + resp.ToString());

                    UpdateRemoteInhibitState.Update = true;


                }
                if (e.PropertyName == "PolarityState" && !SelectedDevice.Module.PolarityState.IsJustRead)
                {

                    // Polarity is sent by enum name for every device. UpdateValue matches the
                    // reply with Contains on NORM or INVE.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PolarityRelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PolarityState.ModeEnum.ToString());

                    UpdatePolarityState.Update = true;
                }

                if (e.PropertyName == "IsolationRelay" && !SelectedDevice.Module.IsolationRelay.IsJustRead)
                {
                    // A demo device receives the enum name and a real device its integer value,
                    // the same split used for slew mode, slew type and parallel mode below.
                    if (SelectedDevice.IsDemoDevice)
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.IsolationRelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.IsolationRelay.ModeEnum.ToString());
                    else
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.IsolationRelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(IsolationRelayEnum), SelectedDevice.Module.IsolationRelay.ModeEnum.ToString())).ToString());

                    UpdateIsolationPolRelay.Update = true;
                }

                // Uses SlewModeCommand, so the write targets the voltage, current or power family
                // chosen by the last configuration read. It holds default(CommandNames) if no read
                // has run yet.
                if (e.PropertyName == "SlewMode")
                {
                    if (!SelectedDevice.Module.SlewMode.IsJustRead)
                    {
                        if (SelectedDevice.IsDemoDevice)
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewModeCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.SlewMode.ModeEnum.ToString());
                        else
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewModeCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(SlewModeEnum), SelectedDevice.Module.SlewMode.ModeEnum.ToString())).ToString());

                        UpdateSlewMode.Update = true;
                    }
                    SelectedDevice.Module.SlewMode.IsJustRead = false;
                }

                // This path writes only the type and leaves the limits and values to
                // SlewTypeUIUpdate. OnSlewTypeChanged is a separate public method that writes and
                // reloads in one call.
                if (e.PropertyName == "SlewType")
                {
                    if (!SelectedDevice.Module.SlewType.IsJustRead)
                    {
                        if(SelectedDevice.IsDemoDevice)
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(Slewtypecommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.SlewType.ModeEnum.ToString());
                        else
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(Slewtypecommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(SlewTypeEnum), SelectedDevice.Module.SlewType.ModeEnum.ToString())).ToString());

                        UpdateSlewType.Update = true;
                    }
                    SelectedDevice.Module.SlewType.IsJustRead = false;
                }

                // Parallel operating mode, sent by name to a demo device and by integer value
                // otherwise. ParallelOperatingModeUIUpdate reads it back.
                if (e.PropertyName == "ParallelOperatingMode")
                {
                    if (!SelectedDevice.Module.ParallelOperatingMode.IsJustRead)
                    {
                        if (SelectedDevice.IsDemoDevice)
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.SystemParallelMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.ParallelOperatingMode.ModeEnum.ToString());
                        else
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.SystemParallelMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ParallelOperatingModeEnum), SelectedDevice.Module.ParallelOperatingMode.ModeEnum.ToString())).ToString());

                        UpdateParallelOperatingMode.Update = true;

                    }
                    SelectedDevice.Module.ParallelOperatingMode.IsJustRead = false;
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Configuration Module Property Changed - " + ex.Message);
            }


        }


        #endregion

        #region UIUpdate
        /// <summary>
        /// Raises or lowers IsJustRead in one step on the selection or value object of every
        /// watched setting. It touches only the objects selected at call time; entries swapped in
        /// later by UpdateValue get their flags set and cleared there. SlewMode and SlewType are
        /// not in this set, because UpdateValue handles their lists.
        /// </summary>
        void UpdateIsJustRead(bool value)
        {
            SelectedDevice.Module.VoltMeasSamples.IsJustRead = value;
            SelectedDevice.Module.CurrMeasSamples.IsJustRead = value;
            SelectedDevice.Module.CurrSlew.IsJustRead = value;
            SelectedDevice.Module.VoltSlew.IsJustRead = value;
            SelectedDevice.Module.PowerSlew.IsJustRead = value;
            SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = value;
            SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = value;
            SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = value;
            SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = value;
            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = value;
            SelectedDevice.Module.PolarityState.IsJustRead = value;
            SelectedDevice.Module.IsolationRelay.IsJustRead = value;
            SelectedDevice.Module.ExtRef.OVPExtRefMode.IsJustRead = value;
            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = value;
            SelectedDevice.Module.RemoteInhibitMode.IsJustRead = value;
            SelectedDevice.Module.RemoteInhibitType.IsJustRead = value;
            SelectedDevice.Module.RemoteInhibitState.IsJustRead = value;
            SelectedDevice.Module.OutputSense.IsJustRead = value;
            SelectedDevice.Module.ParallelOperatingMode.IsJustRead = value;

            SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = value;


            SelectedDevice.Module.RaisingSlewRate.IsJustRead = value;
            SelectedDevice.Module.FallingSlewRate.IsJustRead = value;
            SelectedDevice.Module.RaisingSlewTime.IsJustRead = value;
            SelectedDevice.Module.FallingSlewTime.IsJustRead = value;






        }

        /// <summary>
        /// Consumes the output-sense marker and reselects the sense from the device reply through
        /// UpdateValue, with the current selection's flag raised around the call.
        /// </summary>
        public void OutputSensesUIUpdate()
        {
            if (UpdateOutputSense.Update)
            {
                try
                {
                    UpdateOutputSense.Update = false;
                    string _response = ReadValue.ReadString(SelectedDevice, CommandNames.OutputSense);
                    SelectedDevice.Module.OutputSense.IsJustRead = true;
                    UpdateValue(_response, CommandNames.OutputSense);
                    SelectedDevice.Module.OutputSense.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Output Senses Property Changed - " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Consumes the polarity marker and reselects the polarity state from the device reply.
        /// </summary>
        public void PolarityStateUIUpdate()
        {
            if (UpdatePolarityState.Update)
            {
                try
                {
                    UpdatePolarityState.Update = false;

                    string _response = ReadValue.ReadString(SelectedDevice, CommandNames.PolarityRelay);
                    SelectedDevice.Module.PolarityState.IsJustRead = true;
                    UpdateValue(_response, CommandNames.PolarityRelay);
                    SelectedDevice.Module.PolarityState.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Polarity State Property Changed - " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Consumes the isolation relay marker. UpdateValue's isolation branch also lowers the
        /// previous selection's flag, so both old and new entries end lowered.
        /// </summary>
        public void IsolationPolRelayUIUpdate()
        {
            if (UpdateIsolationPolRelay.Update)
            {
                try
                {
                    UpdateIsolationPolRelay.Update = false;

                    string _response = ReadValue.ReadString(SelectedDevice, CommandNames.IsolationRelay);
                    SelectedDevice.Module.IsolationRelay.IsJustRead = true;
                    UpdateValue(_response, CommandNames.IsolationRelay);
                    SelectedDevice.Module.IsolationRelay.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Isolation Relay Property Changed - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// After refreshing the mode, reads the source and full-scale value only when the reply
        /// equals "ext" ignoring case. An INT reply leaves the source and full-scale value as they
        /// were.
        /// </summary>
        public void VoltExtRefModesUIUpdate()
        {
            if (UpdateVoltExtRefMode.Update)
            {
                try
                {
                    UpdateVoltExtRefMode.Update = false;

                    string _response = ReadValue.ReadString(SelectedDevice, CommandNames.ExtVoltageRefMode);

                    SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = true;
                    UpdateValue(_response, CommandNames.ExtVoltageRefMode);

                    if (_response.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
                    {
                        string _respvref = ReadValue.ReadString(SelectedDevice, CommandNames.ExtVoltageRefSource);
                        SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = true;
                        UpdateValue(_respvref, CommandNames.ExtVoltageRefSource);
                        SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = false;



                        // The full-scale query follows the source just read: ExtVoltFscr for Curr,
                        // ExtVoltFsc otherwise. The flag is raised and lowered here because the
                        // full-scale handler does not lower it while it is up.
                        if (SelectedDevice.Module.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                        {
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFscr);
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }
                        else
                        {
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFsc);
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }



                    }
                    SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = false;

                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Reference Mode Property Changed - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Matches the reply to an enum name ignoring case, so "CURR" selects Curr, without going
        /// through UpdateValue. If no entry matches, the selection becomes null and the next
        /// dereference throws into the catch, which logs it. The full-scale value is then reloaded
        /// with the command that fits the new source.
        /// </summary>
        public void VoltExtRefSourceUIUpdate()
        {
            if (UpdateVoltExtRefSource.Update)
            {
                try
                {
                    UpdateVoltExtRefSource.Update = false;
                    string VoltExtRefSourceResponse = ReadValue.ReadString(SelectedDevice, CommandNames.ExtVoltageRefSource);
                    SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = true;
                    SelectedDevice.Module.ExtRef.VoltExtRefSource = SelectedDevice.Module.ExtRef.VoltExtRefSources.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == VoltExtRefSourceResponse.ToLowerInvariant());
                    SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = false;

                    if (SelectedDevice.Module.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                    {
                        SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFscr);
                        SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                    }
                    else
                    {
                        SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFsc);
                        SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Voltage Reference Source Property Changed - " + ex.Message);
                }
            }
        }


        /// <summary>
        /// When the mode reads back as EXT, the source and full-scale value are refreshed. Outside
        /// SOURCE operating mode, the Curr source entry is first marked not applicable and every
        /// other entry applicable, matching what CommonReadConfigurationSettings does for
        /// bidirectional and ELOAD modes.
        /// </summary>
        public void CurrExtRefModeUIUpdate()
        {
            if (UpdateCurrExtRefMode.Update)
            {
                try
                {
                    UpdateCurrExtRefMode.Update = false;
                    string _response = ReadValue.ReadString(SelectedDevice, CommandNames.ExtCurrRefMode);
                    SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = true;
                    UpdateValue(_response, CommandNames.ExtCurrRefMode);
                    if (_response.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
                    {
                        // In SOURCE mode the source list's applicability is left as it is, and the
                        // source is read straight away.
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                        {
                            string _respcref = ReadValue.ReadString(SelectedDevice, CommandNames.ExtCurrentRefSource);
                            SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = true;
                            UpdateValue(_respcref, CommandNames.ExtCurrentRefSource);
                            SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = false;


                            if (SelectedDevice.Module.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                            {
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFscr);
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                            }
                            else
                            {
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFsc);
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                            }
                        }
                        else
                        {
                            SelectedDevice.Module.ExtRef.CurrExtRefSources.ForEach(x =>
                            {
                                if (x.ModeEnum == ExtRefSourceEnum.Curr)
                                {
                                    x.IsApplicable = false;
                                }
                                else
                                {
                                    x.IsApplicable = true;
                                }
                            });

                            string _respcref = ReadValue.ReadString(SelectedDevice, CommandNames.ExtCurrentRefSource);
                            SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = true;
                            UpdateValue(_respcref, CommandNames.ExtCurrentRefSource);
                            SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = false;


                            if (SelectedDevice.Module.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                            {
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFscr);
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                            }
                            else
                            {
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFsc);
                                SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                            }


                        }
                    }
                    SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Current Reference Mode Property Changed - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reloads the current full-scale value with the command that matches the CurrExtRefSource
        /// already selected on the module: ExtCurrFscr for Curr, ExtCurrFsc otherwise.
        /// </summary>
        public void CurrExtRefSourceUIUpdate()
        {
            if (UpdateCurrExtRefSource.Update)
            {
                try
                {
                    UpdateCurrExtRefSource.Update = false;
                    var response = ReadValue.ReadString(SelectedDevice, CommandNames.ExtCurrentRefSource);
                    SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = true;
                    SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = false;
                    if (SelectedDevice.Module.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                    {
                        SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFscr);
                        SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                    }
                    else
                    {
                        SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFsc);
                        SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Current Reference Source Property Changed - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// After refreshing the mode, reads the type and then the state unless the raw reply
        /// contains "OFF", a case-sensitive test. The type goes first because UpdateValue decodes
        /// the state reply through the selected type and sets which states are applicable.
        /// </summary>
        public void RemoteInhibitModeUIUpdate()
        {
            if (UpdateRemoteInhibitMode.Update)
            {
                try
                {
                    UpdateRemoteInhibitMode.Update = false;
                    var response = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitMode);
                    SelectedDevice.Module.RemoteInhibitMode.IsJustRead = true;
                    UpdateValue(response, CommandNames.RemoteInhibitMode);
                    if (!response.Contains("OFF".ToUpperInvariant()))
                    {
                        var respose1 = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitType);
                        SelectedDevice.Module.RemoteInhibitType.IsJustRead = true;
                        UpdateValue(respose1, CommandNames.RemoteInhibitType);
                        SelectedDevice.Module.RemoteInhibitType.IsJustRead = false;
                        var respose2 = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitState);
                        SelectedDevice.Module.RemoteInhibitState.IsJustRead = true;
                        UpdateValue(respose2, CommandNames.RemoteInhibitState);
                        SelectedDevice.Module.RemoteInhibitState.IsJustRead = false;
                    }

                    SelectedDevice.Module.RemoteInhibitMode.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Remote Inhabit Settings Property Changed - " + ex.Message);
                }
            }
        }
        /// <summary>
        /// A type change is always followed by a state read, since the same state reply decodes
        /// differently and a different pair of states becomes selectable under the new type.
        /// </summary>
        public void RemoteInhibitTypeUIUpdate()
        {
            if (UpdateRemoteInhibitType.Update)
            {
                try
                {
                    UpdateRemoteInhibitType.Update = false;
                    var response = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitType);
                    SelectedDevice.Module.RemoteInhibitType.IsJustRead = true;
                    UpdateValue(response, CommandNames.RemoteInhibitType);
                    var respose1 = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitState);
                    SelectedDevice.Module.RemoteInhibitState.IsJustRead = true;
                    UpdateValue(respose1, CommandNames.RemoteInhibitState);
                    SelectedDevice.Module.RemoteInhibitState.IsJustRead = false;
                    SelectedDevice.Module.RemoteInhibitType.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, ex.Message);
                }
            }
        }
        /// <summary>
        /// Consumes the state marker and decodes the reply through the inhibit type currently
        /// selected on the module.
        /// </summary>
        public void RemoteInhibitStateUIUpdate()
        {
            if (UpdateRemoteInhibitState.Update)
            {
                try
                {
                    UpdateRemoteInhibitState.Update = false;
                    var response = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitState);
                    SelectedDevice.Module.RemoteInhibitState.IsJustRead = true;
                    UpdateValue(response, CommandNames.RemoteInhibitState);
                    SelectedDevice.Module.RemoteInhibitState.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, ex.Message);
                }
            }
        }



        /// <summary>
        /// After reselecting the OVP programming mode, reads ExtOvpFsc only when the reply equals
        /// EXT ignoring case.
        /// </summary>
        public void OVPExtRefModesUIUpdate()
        {
            if (UpdateOVPExtRefMode.Update)
            {
                try
                {
                    UpdateOVPExtRefMode.Update = false;
                    string _response = ReadValue.ReadString(SelectedDevice, CommandNames.VoltProtProgMode);
                    SelectedDevice.Module.ExtRef.OVPExtRefMode.IsJustRead = true;
                    UpdateValue(_response, CommandNames.VoltProtProgMode);
                    if (_response.ToString().ToUpperInvariant() == ExtRefModeEnum.Ext.ToString().ToUpperInvariant())
                    {
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltProtProgFSC);
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = false;
                    }

                    SelectedDevice.Module.ExtRef.OVPExtRefMode.IsJustRead = false;

                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While OVP Reference Mode Property Changed - " + ex.Message);
                }
            }
        }



        /// <summary>
        /// Consumes the parallel mode marker and reselects the mode from the reply, accepting digit
        /// or word forms.
        /// </summary>
        public void ParallelOperatingModeUIUpdate()
        {
            if (UpdateParallelOperatingMode.Update)
            {
                try
                {
                    UpdateParallelOperatingMode.Update = false;

                    var response = ReadValue.ReadString(SelectedDevice, CommandNames.SystemParallelMode);
                    SelectedDevice.Module.ParallelOperatingMode.IsJustRead = true;
                    UpdateValue(response, CommandNames.SystemParallelMode);
                    SelectedDevice.Module.ParallelOperatingMode.IsJustRead = false;
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Output Senses Property Changed - " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Starts the full configuration read on the worker. A call made while a read is running is
        /// ignored rather than queued, which also avoids the InvalidOperationException that
        /// RunWorkerAsync throws on a busy worker.
        /// </summary>
        public void Read()
        {
            if (!GetSystemModeSettings.IsBusy)
            {
                GetSystemModeSettings.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Raised after DoWork returns, whether or not the read succeeded. It sends a message that
        /// clears the loading state and allows demo-device loading again.
        /// </summary>
        private void GetSystemModeSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
        }

        /// <summary>
        /// Runs on a pool thread. It sends the loading message through the weak-reference
        /// messenger, which delivers synchronously on this same thread. It then pauses 500 ms
        /// before the device reads start.
        /// </summary>
        private void GetSystemModeSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
            System.Threading.Thread.Sleep(500);
            ReadConfigurationsSettings();
        }
        /// <summary>
        /// Reads the operating mode first, since the slew, protection and external-reference reads
        /// that follow branch on it, and derives the source and sink flags from it. The method is
        /// public and synchronous, so a direct call blocks its caller for the whole device
        /// exchange.
        /// </summary>
        public void ReadConfigurationsSettings()
        {
            try
            {
                // Every watched flag is raised before the bulk read, so the values assigned during
                // the read fire no write-back handlers. If an exception is thrown, the catch also
                // calls UpdateIsJustRead(false), so the flags are lowered on every path.
                UpdateIsJustRead(true);
                // Picks the first operating mode whose name contains the reply, ignoring case. For
                // example, a reply of "SOURCE" matches a name containing "source". With no match
                // OperatingMode becomes null, the next check throws, and the catch logs the error
                // and lowers the flags.
                string mode = ReadValue.ReadString(SelectedDevice, CommandNames.SystemMode);
                SelectedDevice.Module.OperatingMode = SelectedDevice.Module.OperatingModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(mode.ToLowerInvariant()));

                // SOURCE sets source on and sink off, bi_DIR sets both on, and ELOAD or any other
                // mode sets both off.
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                {
                    IsSourceMode = true;
                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                    {
                        IsSinkMode = true;
                    }
                    else
                    {
                        IsSinkMode = false;
                    }

                }
                else
                {
                    IsSourceMode = false;
                    IsSinkMode = false;
                }
                CommonReadConfigurationSettings();

                UpdateIsJustRead(false);
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Read Settings  - " + ex.Message);
                UpdateIsJustRead(false);
            }
        }
        /// <summary>
        /// Loads the configuration in a fixed order: slew settings or protection limits depending
        /// on operating mode, then remote inhibit, output sense, parallel mode, analog programming,
        /// isolation relay and measurement samples. Optional parts are read only when the module's
        /// option parameters mark them applicable. It assumes the caller has raised IsJustRead, as
        /// ReadConfigurationsSettings does, because several assignments here rely on that to avoid
        /// writing back.
        /// </summary>
        public void CommonReadConfigurationSettings()
        {
            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
            {

                // Starting command set for SOURCE, ELOAD and bidirectional modes. The VOLTAGE and
                // CURRENT branches below replace all five, and CP mode replaces them again, so
                // these first values remain only when the programming type is neither and CP mode
                // is off.
                SlewModeCommand = CommandNames.VoltSlewMode;
                Slewtypecommand = CommandNames.VoltSlewType;
                SlewrateMax = CommandNames.VoltSlew;
                SlewrateMin = CommandNames.VoltSlewRateMax;
                SlewCommand = CommandNames.VoltSlewRateMin;

                // Voltage programming selects the voltage slew family and the V/ms units.
                if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
                {
                    SlewModeCommand = CommandNames.VoltSlewMode;
                    Slewtypecommand = CommandNames.VoltSlewType;
                    SlewCommand = CommandNames.VoltSlew;
                    SlewrateMax = CommandNames.VoltSlewRateMax;
                    SlewrateMin = CommandNames.VoltSlewRateMin;
                    SlewHeading = "Voltage Slew Settings";
                    SlewUnits = "(V/ms)";
                }
                else if (SelectedDevice.Module.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
                {
                    SlewModeCommand = CommandNames.CurrSlewMode;
                    Slewtypecommand = CommandNames.CurrSlewType;
                    SlewCommand = CommandNames.CurrSlew;
                    SlewrateMax = CommandNames.CurrSlewRateMax;
                    SlewrateMin = CommandNames.CurrSlewRateMin;
                    SlewHeading = "Current Slew Settings";
                    SlewUnits = "(A/ms)";
                }

                // Checked after the programming type so it overrides either choice. It switches
                // the commands to the power family, the caption to power slew and the units to
                // kW/ms.
                if (SelectedDevice.Module.IsCPMode)
                {
                    SlewModeCommand = CommandNames.PowSlewMode;
                    Slewtypecommand = CommandNames.PowSlewType;
                    SlewCommand = CommandNames.PowSlew;
                    SlewrateMax = CommandNames.PowSlewRateMax;
                    SlewrateMin = CommandNames.PowSlewRateMin;
                    SlewHeading = "Power Slew Settings";
                    SlewUnits = "(kW/ms)";
                }

                // Slew mode is read before slew type. Both go through UpdateValue and re-read the
                // limits and the rising/falling pair. Reading the type last means the values
                // finally loaded match the type just read.
                if ( SelectedDevice.Module.MiBEAMOptionParams.SlewMode_Applicable)
                {
                    string SlewModeResponse = ReadValue.ReadString(SelectedDevice, SlewModeCommand);
                    UpdateValue(SlewModeResponse, SlewModeCommand);
                }


                string SlewTypeResponse = ReadValue.ReadString(SelectedDevice, Slewtypecommand);
                UpdateValue(SlewTypeResponse, Slewtypecommand);

            }
            else
            {


                // Outside SOURCE, BIDIR and ELOAD, the protection limits are read. The range is set
                // before the value so that the value lands inside the new bounds.
                SelectedDevice.Module.OVP.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMin);
                SelectedDevice.Module.OVP.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMax);
                var ovp = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtection);
                SelectedDevice.Module.OVP.BackgroundUpdateValue(ovp);


                // Positive and negative current protection follow the same order as OVP: minimum,
                // then maximum, then the value.
                SelectedDevice.Module.OCP_Positive.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMin);
                SelectedDevice.Module.OCP_Positive.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMax);
                var ocppos = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPos);
                SelectedDevice.Module.OCP_Positive.BackgroundUpdateValue(ocppos);




                SelectedDevice.Module.OCP_Negative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMin);
                SelectedDevice.Module.OCP_Negative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMax);
                var ocpneg = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNeg);
                SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(ocpneg);
            }


            // Remote inhibit mode is read in every operating mode. The type and state are read,
            // and their controls enabled, only when the reply does not contain "off" ignoring
            // case. The type comes before the state because the state reply is decoded through the
            // type.
            string rimode = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitMode);
            UpdateValue(rimode, CommandNames.RemoteInhibitMode);
            if (!rimode.ToLowerInvariant().Contains("off".ToLowerInvariant()))
            {
                string rit = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitType);
                UpdateValue(rit, CommandNames.RemoteInhibitType);
                SelectedDevice.Module.RemoteInhibitType.IsEnabled = true;
                string rist = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitState);
                UpdateValue(rist, CommandNames.RemoteInhibitState);
                SelectedDevice.Module.RemoteInhibitState.IsEnabled = true;
            }
            // Output sense is read only when the option parameters mark it applicable. UpdateValue
            // accepts the digit, LOCAL/REMOTE or OFF/ON forms.
            if (SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable)
            {
                string outputsense = ReadValue.ReadString(SelectedDevice, CommandNames.OutputSense);
                UpdateValue(outputsense, CommandNames.OutputSense);
            }

            // Parallel mode needs both a parallel unit and the option flag; if either is false,
            // the selection keeps its previous value.
            if (SelectedDevice.Module.IsParallelUnit && SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable)
            {
                string parallelmode = ReadValue.ReadString(SelectedDevice, CommandNames.SystemParallelMode);
                UpdateValue(parallelmode, CommandNames.SystemParallelMode);
            }
            // Analog programming settings exist only in SOURCE, ELOAD and bidirectional modes, and
            // are read only when the option parameters mark them applicable.
            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
            {
                if (SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable)
                {
                    // The source and full-scale reads follow only a reply equal to "ext" ignoring
                    // case. The full-scale command depends on the source read just before it.
                    string extvoltref = ReadValue.ReadString(SelectedDevice, CommandNames.ExtVoltageRefMode);
                    UpdateValue(extvoltref, CommandNames.ExtVoltageRefMode);
                    if (extvoltref.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
                    {
                        string extvoltsc = ReadValue.ReadString(SelectedDevice, CommandNames.ExtVoltageRefSource);
                        UpdateValue(extvoltsc, CommandNames.ExtVoltageRefSource);
                        if (SelectedDevice.Module.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                        {
                            // Raised and lowered here explicitly, because the full-scale handler
                            // leaves a raised flag untouched.
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFscr);
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }
                        else
                        {
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtVoltFsc);
                            SelectedDevice.Module.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }

                    }
                    // The OVP programming mode is read whatever the voltage reference mode is. Its
                    // full-scale value is read only when the mode reads EXT.
                    string ovpdat = ReadValue.ReadString(SelectedDevice, CommandNames.VoltProtProgMode);
                    UpdateValue(ovpdat, CommandNames.VoltProtProgMode);
                    if (ovpdat.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
                    {
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = true;
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltProtProgFSC);
                        SelectedDevice.Module.ExtRef.ExtOvpFsc.IsJustRead = false;
                    }
                    // The current reference mode is read last among the analog settings. Its
                    // source and full-scale value follow only an EXT reply.
                    string extcurref = ReadValue.ReadString(SelectedDevice, CommandNames.ExtCurrRefMode);
                    UpdateValue(extcurref, CommandNames.ExtCurrRefMode);
                    if (extcurref.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
                    {

                        // In BIDIR and ELOAD modes the current reference cannot come from a current
                        // source, so the Curr entry is marked not applicable. SOURCE mode allows
                        // both entries.
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                        {
                            SelectedDevice.Module.ExtRef.CurrExtRefSources.ForEach(x =>
                            {
                                if (x.ModeEnum == ExtRefSourceEnum.Curr)
                                {
                                    x.IsApplicable = false;
                                }
                                else
                                {
                                    x.IsApplicable = true;
                                }
                            });
                        }
                        else
                        {
                            SelectedDevice.Module.ExtRef.CurrExtRefSources.ForEach(x =>
                            {

                                x.IsApplicable = true;

                            });
                        }



                        // The full-scale command then follows the source read here: ExtCurrFscr
                        // for Curr, ExtCurrFsc otherwise.
                        string extcursc = ReadValue.ReadString(SelectedDevice, CommandNames.ExtCurrentRefSource);
                        UpdateValue(extcursc, CommandNames.ExtCurrentRefSource);
                        if (SelectedDevice.Module.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                        {
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFscr);
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                        }
                        else
                        {
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = true;
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.ExtCurrFsc);
                            SelectedDevice.Module.ExtRef.ExtCurrFsc.IsJustRead = false;
                        }

                    }
                }
            }
          
            // The isolation relay is read in every operating mode, but only when its option is
            // applicable. UpdateValue's isolation branch lowers both the old and the new entry's
            // flags.
            if (SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable)
            {
                string respIso = ReadValue.ReadString(SelectedDevice, CommandNames.IsolationRelay);
                UpdateValue(respIso, CommandNames.IsolationRelay);
            }

            // Assigned directly. With the flags raised by ReadConfigurationsSettings, each samples
            // handler skips its write and lowers the flag when this assignment's change event
            // arrives.
            SelectedDevice.Module.VoltMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasSamplesVolt);
            SelectedDevice.Module.CurrMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasSamplesCurr);

        }

        #endregion


    }
}

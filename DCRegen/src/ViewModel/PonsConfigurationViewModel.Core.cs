/*
 * Keeps one device's power-on settings, held in the shared Pons model, in step with the unit. The
 * constructor points the slew section at the voltage slew commands and attaches the worker
 * handlers. It then builds the list of licensed operating modes and subscribes a handler to the
 * PropertyChanged event of the Pons model and of each of its values. ReadPonsOutputSettings fills
 * that model from the unit, raising IsJustRead around what it assigns so the subscribed handlers
 * leave those values alone. Initialize must run before a fresh read of the mode-dependent
 * settings, and ReadPonsOutputSettings calls it itself for the modes that have them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Utility;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// View model of the PONS tab: the power-on settings of one device, held in
    /// SelectedDevice.Module.Pons. Every edit is written to the unit and read back; values loaded
    /// from the unit carry IsJustRead, so they are not written straight back.
    /// </summary>
    internal partial class PonsConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Its DoWork and RunWorkerCompleted handlers are attached once, in the constructor, so one
        /// instance serves every read of this page.
        /// </summary>
        private BackgroundWorker readResettingsworker = new BackgroundWorker();
        /// <summary>
        /// The field has the same name as its type; each ReadString call sends one query for
        /// SelectedDevice and returns the reply text.
        /// </summary>
        private ReadValue ReadValue = new ReadValue();

        /// <summary>
        /// True while SourceModeSettings hands the programming type to UpdateValue, which then
        /// leaves the limits to SourceModeSettings instead of loading them itself.
        /// </summary>
        private bool check;

        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            // Raises the notification on every assignment, even when the same device is assigned
            // again.
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Only Initialize clears this here; it stays false for a mode that is not licensed,
        /// because then nothing is read.
        /// </summary>
        private bool _isSourceMode;
        /// <summary>
        /// True once the setpoints, limits and protections of the power-on mode have been read.
        /// </summary>
        public bool IsSourceMode
        {
            get { return _isSourceMode; }
            set
            {
                _isSourceMode = value;
                OnPropertyChanged("IsSourceMode");
            }
        }

        /// <summary>
        /// Held in a field of its own, so a binding sees the chassis type without reading the Pons
        /// model.
        /// </summary>
        private bool _isParallelType;
        /// <summary>
        /// True when the power-on chassis type is parallel, or when the chassis type does not
        /// apply to the unit.
        /// </summary>
        public bool IsParallelType
        {
            get { return _isParallelType; }
            set
            {
                _isParallelType = value;
                OnPropertyChanged("IsParallelType");
            }
        }

        /// <summary>
        /// Of the five slew command names, this is the only one whose setter raises a notification;
        /// the other four change silently, so a binding sees only the value they had when it first
        /// read them.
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

        CommandNames slewtypecommand;
        public CommandNames Slewtypecommand
        {
            get { return slewtypecommand; }
            set { slewtypecommand = value; }
        }

        CommandNames slewrateMax;
        public CommandNames SlewrateMax
        {
            get { return slewrateMax; }
            set { slewrateMax = value; }
        }

        CommandNames slewrateMin;
        public CommandNames SlewrateMin
        {
            get { return slewrateMin; }
            set { slewrateMin = value; }
        }

        CommandNames slewCommand;
        public CommandNames SlewCommand
        {
            get { return slewCommand; }
            set { slewCommand = value; }
        }

        /// <summary>
        /// Starts as the voltage heading, to match the voltage slew commands chosen in the
        /// constructor.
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
        /// Starts as the voltage slew unit, matching SlewHeading.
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

        // Raised after a setting is written, so the next UpdateUIListBoxSettings pass reads it back.
        UpdateRegMode UpdateRegMode = new UpdateRegMode();
        UpdateProgType UpdateProgType = new UpdateProgType();
        UpdateOutputSense UpdateOutputSense = new UpdateOutputSense();
        UpdateACInput UpdateACInput = new UpdateACInput();
        UpdateChassisType UpdateChassisType = new UpdateChassisType();
        UpdateSeriesMode UpdateSeriesMode = new UpdateSeriesMode();
        UpdateParallelOperatingMode UpdateParallelOperatingMode = new UpdateParallelOperatingMode();
        UpdatePolarityState UpdatePolarityState = new UpdatePolarityState();
        UpdateIsolationRelayState UpdateIsolationRelayState = new UpdateIsolationRelayState();
        UpdateRemoteInhibitMode UpdateRemoteInhibitMode = new UpdateRemoteInhibitMode();
        UpdateRemoteInhibitType UpdateRemoteInhibitType = new UpdateRemoteInhibitType();
        UpdateRemoteInhibitState UpdateRemoteInhibitState = new UpdateRemoteInhibitState();
        UpdateVoltExtRefMode UpdateVoltExtRefMode = new UpdateVoltExtRefMode();
        UpdateVoltExtRefSource UpdateVoltExtRefSource = new UpdateVoltExtRefSource();
        UpdateCurrExtRefMode UpdateCurrExtRefMode = new UpdateCurrExtRefMode();
        UpdateCurrExtRefSource UpdateCurrExtRefSource = new UpdateCurrExtRefSource();
        UpdateOVPExtRefMode UpdateOVPExtRefMode = new UpdateOVPExtRefMode();

        /// <summary>
        /// The power-on operating modes the unit is licensed for, by the name sent to the unit.
        /// </summary>
        public List<Options<OperatingModeEnum>> OperatingModeOptions { get; set; }

        /// <summary>
        /// Can run only with a non-null option; the option is passed unchanged to SetModetoDevice.
        /// </summary>
        public RelayCommand<Options<OperatingModeEnum>> SetOperatingModeCommand { get; set; }
        public RelayCommand RestorePonsDefaultCommand { get; set; }

        /// <summary>
        /// Device, its Module, its Pons model and every Pons value subscribed below must be
        /// non-null, or the constructor throws before it finishes.
        /// </summary>
        public PonsConfigurationViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;

            // The voltage slew commands are the starting set; all five names and both labels are
            // set here together, so they describe the same slew section.
            SlewModeCommand = CommandNames.PonsVoltSlewMode;
            Slewtypecommand = CommandNames.PonsVoltSlewType;
            SlewCommand = CommandNames.PonsVoltSlew;
            SlewrateMax = CommandNames.PonsVoltSlewRateMax;
            SlewrateMin = CommandNames.PonsVoltSlewRateMin;
            SlewHeading = "Voltage Slew Settings";
            SlewUnits = "(V/ms)";

            // Attached once per instance; attaching again would run each handler twice per read.
            readResettingsworker.DoWork += ReadResettingsworker_DoWork;
            readResettingsworker.RunWorkerCompleted += ReadResettingsworker_RunWorkerCompleted;

            // Built once, when the view model is created: a later change to IsApplicable does not
            // update it. Only the name is copied, as Text. For example, with three modes of which
            // the first and third are applicable, the list holds those two names in the same
            // order.
            OperatingModeOptions = SelectedDevice.Module.Pons.OperatingModes.Where(x => x.IsApplicable).Select(x => new Options<OperatingModeEnum>() { Text = x.Name }).ToList();

            // The parameter check means a binding with no selected option leaves the command
            // disabled instead of calling SetModetoDevice with null.
            SetOperatingModeCommand = new RelayCommand<Options<OperatingModeEnum>>(option =>
            {
                SetModetoDevice(option);
            }, option => option != null);

            // Runs on whichever thread invokes the command; OnRestorePonsDefault does the work.
            RestorePonsDefaultCommand = new RelayCommand(() =>
            {
                OnRestorePonsDefault();
            });

            // The same handlers are detached and then attached. Each subscription lets the shared
            // Pons model keep this view model reachable for as long as the model is alive.
            SelectedDevice.Module.Pons.PropertyChanged -= Pons_Module_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.PropertyChanged -= Pons_ExternalProgram_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.PropertyChanged -= Pons_ExtVoltFsc_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.PropertyChanged -= Pons_ExtCurrFsc_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.PropertyChanged -= Pons_ExtOVPFsc_PropertyChanged;
            SelectedDevice.Module.Pons.Volt.PropertyChanged -= Pons_Volt_PropertyChanged;
            SelectedDevice.Module.Pons.VoltHighLim.PropertyChanged -= Pons_Volt_High_PropertyChanged;
            SelectedDevice.Module.Pons.VoltLowLim.PropertyChanged -= Pons_Volt_Low_PropertyChanged;
            SelectedDevice.Module.Pons.VoltSoftLimit.PropertyChanged -= Pons_Volt_Soft_Limit_PropertyChanged;
            SelectedDevice.Module.Pons.Curr.PropertyChanged -= Pons_Curr_PropertyChanged;
            SelectedDevice.Module.Pons.CurrPositiveLim.PropertyChanged -= Pons_Curr_Positive_PropertyChanged;
            SelectedDevice.Module.Pons.CurrNegativeLim.PropertyChanged -= Pons_Curr_Negative_PropertyChanged;
            SelectedDevice.Module.Pons.CurrSoftLimitHigh.PropertyChanged -= Pons_Curr_Soft_Limit_High_PropertyChanged;
            SelectedDevice.Module.Pons.CurrSoftLimitLow.PropertyChanged -= Pons_Curr_Soft_Limit_Low_PropertyChanged;
            SelectedDevice.Module.Pons.Power.PropertyChanged -= Pons_Power_PropertyChanged;
            SelectedDevice.Module.Pons.PowerPositiveLim.PropertyChanged -= Pons_Power_Positive_PropertyChanged;
            SelectedDevice.Module.Pons.PowerNegativeLim.PropertyChanged -= Pons_Power_Negative_PropertyChanged;
            SelectedDevice.Module.Pons.PowerSoftLimitHigh.PropertyChanged -= Pons_Power_High_SoftLimit_PropertyChanged;
            SelectedDevice.Module.Pons.PowerSoftLimitLow.PropertyChanged -= Pons_Power_Low_SoftLimit_PropertyChanged;
            SelectedDevice.Module.Pons.SinkResistance.PropertyChanged -= Pons_Resistance_PropertyChanged;
            SelectedDevice.Module.Pons.SinkResistanceSoftLimit.PropertyChanged -= Pons_ResistanceSoftLimit_PropertyChanged;
            SelectedDevice.Module.Pons.SeriesResistance.PropertyChanged -= Pons_SeriesResistanceValue_PropertyChanged;
            SelectedDevice.Module.Pons.VoltageProtection.PropertyChanged -= Pons_VoltProtection_PropertyChanged;
            SelectedDevice.Module.Pons.CurrentProtectionPositive.PropertyChanged -= Pons_CurrentProtectionPositive_PropertyChanged;
            SelectedDevice.Module.Pons.CurrentProtectionNegative.PropertyChanged -= Pons_CurrentProtectionNegative_PropertyChanged;
            SelectedDevice.Module.Pons.OutputSense.PropertyChanged -= Pons_OutputSense_PropertyChanged;
            SelectedDevice.Module.Pons.RegDelay.PropertyChanged -= Pons_RegDelay_PropertyChanged;
            SelectedDevice.Module.Pons.CurrMeasSamples.PropertyChanged -= Pons_CurrentAvgSample_PropertyChanged;
            SelectedDevice.Module.Pons.VoltMeasSamples.PropertyChanged -= Pons_VoltageAvgSample_PropertyChanged;
            SelectedDevice.Module.Pons.RaisingSlewRate.PropertyChanged -= Pons_RaisingSlewRate_PropertyChanged;
            SelectedDevice.Module.Pons.FallingSlewRate.PropertyChanged -= Pons_FallingSlewRate_PropertyChanged;
            SelectedDevice.Module.Pons.RaisingSlewTime.PropertyChanged -= Pons_RaisingSlewTime_PropertyChanged;
            SelectedDevice.Module.Pons.FallingSlewTime.PropertyChanged -= Pons_FallingSlewTime_PropertyChanged;

            // The first handler listens to the Pons model itself and the ExtRef handler to the
            // external reference group; every other handler listens to exactly one value, under a
            // matching name.
            SelectedDevice.Module.Pons.PropertyChanged += Pons_Module_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.PropertyChanged += Pons_ExternalProgram_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.PropertyChanged += Pons_ExtVoltFsc_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.PropertyChanged += Pons_ExtCurrFsc_PropertyChanged;
            SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.PropertyChanged += Pons_ExtOVPFsc_PropertyChanged;
            SelectedDevice.Module.Pons.Volt.PropertyChanged += Pons_Volt_PropertyChanged;
            SelectedDevice.Module.Pons.VoltHighLim.PropertyChanged += Pons_Volt_High_PropertyChanged;
            SelectedDevice.Module.Pons.VoltLowLim.PropertyChanged += Pons_Volt_Low_PropertyChanged;
            SelectedDevice.Module.Pons.VoltSoftLimit.PropertyChanged += Pons_Volt_Soft_Limit_PropertyChanged;
            SelectedDevice.Module.Pons.Curr.PropertyChanged += Pons_Curr_PropertyChanged;
            SelectedDevice.Module.Pons.CurrPositiveLim.PropertyChanged += Pons_Curr_Positive_PropertyChanged;
            SelectedDevice.Module.Pons.CurrNegativeLim.PropertyChanged += Pons_Curr_Negative_PropertyChanged;
            SelectedDevice.Module.Pons.CurrSoftLimitHigh.PropertyChanged += Pons_Curr_Soft_Limit_High_PropertyChanged;
            SelectedDevice.Module.Pons.CurrSoftLimitLow.PropertyChanged += Pons_Curr_Soft_Limit_Low_PropertyChanged;
            SelectedDevice.Module.Pons.Power.PropertyChanged += Pons_Power_PropertyChanged;
            SelectedDevice.Module.Pons.PowerPositiveLim.PropertyChanged += Pons_Power_Positive_PropertyChanged;
            SelectedDevice.Module.Pons.PowerNegativeLim.PropertyChanged += Pons_Power_Negative_PropertyChanged;
            SelectedDevice.Module.Pons.PowerSoftLimitHigh.PropertyChanged += Pons_Power_High_SoftLimit_PropertyChanged;
            SelectedDevice.Module.Pons.PowerSoftLimitLow.PropertyChanged += Pons_Power_Low_SoftLimit_PropertyChanged;
            SelectedDevice.Module.Pons.SinkResistance.PropertyChanged += Pons_Resistance_PropertyChanged;
            SelectedDevice.Module.Pons.SinkResistanceSoftLimit.PropertyChanged += Pons_ResistanceSoftLimit_PropertyChanged;
            SelectedDevice.Module.Pons.SeriesResistance.PropertyChanged += Pons_SeriesResistanceValue_PropertyChanged;
            SelectedDevice.Module.Pons.VoltageProtection.PropertyChanged += Pons_VoltProtection_PropertyChanged;
            SelectedDevice.Module.Pons.CurrentProtectionPositive.PropertyChanged += Pons_CurrentProtectionPositive_PropertyChanged;
            SelectedDevice.Module.Pons.CurrentProtectionNegative.PropertyChanged += Pons_CurrentProtectionNegative_PropertyChanged;
            SelectedDevice.Module.Pons.OutputSense.PropertyChanged += Pons_OutputSense_PropertyChanged;
            SelectedDevice.Module.Pons.RegDelay.PropertyChanged += Pons_RegDelay_PropertyChanged;
            SelectedDevice.Module.Pons.CurrMeasSamples.PropertyChanged += Pons_CurrentAvgSample_PropertyChanged;
            SelectedDevice.Module.Pons.VoltMeasSamples.PropertyChanged += Pons_VoltageAvgSample_PropertyChanged;
            SelectedDevice.Module.Pons.RaisingSlewRate.PropertyChanged += Pons_RaisingSlewRate_PropertyChanged;
            SelectedDevice.Module.Pons.FallingSlewRate.PropertyChanged += Pons_FallingSlewRate_PropertyChanged;
            SelectedDevice.Module.Pons.RaisingSlewTime.PropertyChanged += Pons_RaisingSlewTime_PropertyChanged;
            SelectedDevice.Module.Pons.FallingSlewTime.PropertyChanged += Pons_FallingSlewTime_PropertyChanged;
        }

        /// <summary>
        /// Raises or lowers IsJustRead on every power-on value at once, so values assigned while
        /// the settings are read from the unit are not written back to it. The choices (modes,
        /// types, states) are flagged list by list where they are read.
        /// </summary>
        private void IsJustRead(bool value)
        {
            // Applied to every value in this list together, so a read that assigns several of them
            // at once sends none back.
            SelectedDevice.Module.Pons.Volt.IsJustRead = value;
            SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = value;
            SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = value;
            SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = value;
            SelectedDevice.Module.Pons.Curr.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = value;
            SelectedDevice.Module.Pons.Power.IsJustRead = value;
            SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = value;
            SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = value;
            SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = value;
            SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = value;
            SelectedDevice.Module.Pons.SinkResistance.IsJustRead = value;
            SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsJustRead = value;
            SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = value;
            SelectedDevice.Module.Pons.VoltageProtection.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = value;
            // OutputSense is subscribed in the constructor but is not flagged in this method.
            SelectedDevice.Module.Pons.RegDelay.IsJustRead = value;
            SelectedDevice.Module.Pons.VoltMeasSamples.IsJustRead = value;
            SelectedDevice.Module.Pons.CurrMeasSamples.IsJustRead = value;
            SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead = value;
            SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead = value;
            SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead = value;
            SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead = value;
            // The external reference full-scale values are flagged here; the external reference
            // modes and sources are not.
            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = value;
            SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = value;
            SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = value;
        }

        /// <summary>
        /// Prepares the page for a fresh read of the mode-dependent settings: the setpoints,
        /// limits and protections count as not read until SourceModeSettings has read them.
        /// </summary>
        public void Initialize()
        {
            // Clears only the flag: values already read stay in the model until SourceModeSettings
            // reads them again.
            IsSourceMode = false;
        }

        /// <summary>
        /// Reads all power-on settings from the unit; runs on readResettingsworker. The power-on
        /// operating mode is read first, because every later read depends on it, and then the same
        /// reads follow as after a mode change in SetModetoDevice.
        /// </summary>
        public void ReadPonsOutputSettings()
        {
            try
            {
                // This reply decides everything read after it; if the query throws, the catch
                // below logs the error and nothing further is read.
                string response = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOperatingMode);
                // The choices are flagged before OperatingMode is assigned and cleared right
                // after. The assignment is therefore not written back to the unit, and the
                // operator's next pick is.
                SelectedDevice.Module.Pons.OperatingModes.ForEach(x => x.IsJustRead = true);
                // Matching is a case-insensitive substring test, taking the first mode in list
                // order whose name contains the reply; a reply of "Ab" would match a mode named
                // "XABY". mode gets the matched item itself. If no name matches, mode is null, the
                // next line throws, and the catch logs it.
                var mode = SelectedDevice.Module.Pons.OperatingMode = SelectedDevice.Module.Pons.OperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(response.ToLowerInvariant()));
                SelectedDevice.Module.Pons.OperatingModes.ForEach(x => x.IsJustRead = false);

                // Only these three modes have setpoints, limits and protections to read; every
                // other mode gets the common settings alone.
                if (mode.ModeEnum == OperatingModeEnum.SOURCE || mode.ModeEnum == OperatingModeEnum.SLAVE || mode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    // Runs before the applicability test, so IsSourceMode drops to false even when
                    // the mode turns out not to be licensed.
                    Initialize();

                    // A mode that is not licensed gets no further reads, not even the common
                    // settings.
                    if (mode.IsApplicable)
                    {
                        // Common settings first, then the mode settings, then the control
                        // visibility, so the visibility update runs after both reads.
                        ReadPonsCommonSetting();
                        SourceModeSettings();
                        UpdateControlVisiblity();
                    }
                }
                else
                {
                    // Initialize is not called on this path, so IsSourceMode keeps the value left
                    // by an earlier read.
                    ReadPonsCommonSetting();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed here, so the worker finishes normally and its
                // completion handler still runs.
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Read PONS Settings - " + ex.Message);
            }
        }
    }
}

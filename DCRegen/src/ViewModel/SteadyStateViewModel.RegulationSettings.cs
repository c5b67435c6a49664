/*
 * Reads regulation-related settings and limits from the selected device into its module model. A
 * confirmation dialog either switches the device to its first listed operating mode or shuts the
 * application down. UpdateRegulationSettings picks the allowed regulation modes from the operating
 * mode, the programming type and the module's option flags, then updates the shared RegModes list
 * on the UI thread. ReadStedyStateSettings flags every battery and PV parameter, then sends the
 * read to the handler for the active operating mode. The two limit readers fill each parameter's
 * MinValue/MaxValue from one ReadValue query per bound, all working on SelectedDevice.Module.
 */
using Telerik.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Telerik.Windows.Data;
using DCRegen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System.Reflection;
using System.Data.Common;
using Telerik.Windows.Diagrams.Core;
using DeviceCommunication;
using System.Threading;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Read Settings
        /// <summary>
        /// Runs when the operating-mode confirmation window closes. On confirmation it writes the
        /// module's first operating mode to the device, reads the mode back and resolves the
        /// module's OperatingMode from that reply. Any other result ends the application.
        /// </summary>
        private void OnConfirmationOperatingWindowClosed(object sender, WindowClosedEventArgs e)
        {
            var Result = e.DialogResult;

            // DialogResult is a nullable bool, so a window closed without a result (null) is
            // treated like a refusal and also leads to Shutdown.
            if (Result == true)
            {
                var OperatingMode = SelectedDevice.Module.OperatingModes.FirstOrDefault();
                // The command is the SystemMode set-command text for this device and chassis
                // address, then a space, then the mode name.
                SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.SystemMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {OperatingMode.Name}");

                // The mode is read back from the device rather than assumed from what was written,
                // so the model reflects what the device actually accepted.
                var selectedMode = ReadValue.ReadString(SelectedDevice, CommandNames.SystemMode);
                // Matching is case-insensitive containment of the reply within each mode name, and
                // the first matching mode wins. For example, a reply of "source" selects the first
                // mode whose lower-cased name contains "source".
                SelectedDevice.Module.OperatingMode = SelectedDevice.Module.OperatingModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedMode.ToLowerInvariant()));
                // Called only after Module.OperatingMode has been replaced, so it receives the
                // device with the read-back mode already set.
                SetselectedOperatingModes(SelectedDevice);
            }
            else
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Derives IsSourceMode from the other two mode flags. It is true only when neither
        /// IsSinkMode nor IsSourceSeriesMode is set. If either flag is true, IsSourceMode is false.
        /// Exceptions are logged at Info severity and not rethrown.
        /// </summary>
        private void SetSourceModes(bool isLiveUpdate = false)
        {
            try
            {
                IsSourceMode = !IsSinkMode && !IsSourceSeriesMode;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, ex.Message);
            }
        }
        /// <summary>
        /// Builds the set of regulation modes the device allows, then applies it to every entry in
        /// Module.RegModes. The set depends on the operating mode, on whether voltage or current is
        /// being programmed, and on the MiBEAMOptionParams flags. After that it reads the device's
        /// current mode and refreshes the regulation-mode list box.
        /// </summary>
        public void UpdateRegulationSettings( ProgrammingTypeEnum programmingtype)
        {
            // The list is used only through Contains further down, so the order in which modes are
            // added does not change the result.
            List<RegulationModeEnum> ApplicableRegSettings = new List<RegulationModeEnum>();
            
            // BIDIR, SOURCE and ELOAD each offer a different voltage-side and current-side
            // mode set. ELOAD alone adds the CR-based modes, and only SOURCE and ELOAD add CPCV.
            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
            {
                // Only VOLTAGE takes the voltage-side branch. Every other programming type, not
                // just CURRENT, falls through to the current-side modes.
                if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                {
                    // A unit that is both parallel and series-connected is limited to CV alone,
                    // whatever the option flags say. The current-side branch has no such check.
                    if (SelectedDevice.Module.IsParallelUnit && SelectedDevice.Module.IsSeriesConnection)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    else
                    {
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CV);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_SER_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVSerResistance);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCP_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVCP);
                        }
                    }
                }
                else
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.CC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CC);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCV_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CCCV);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCP_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CCCP);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                    }
                }
            }
            else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
            {
                // SOURCE offers the same voltage-side modes as bi_DIR plus CPCV, added in a
                // different order. Its current-side set matches bi_DIR.
                if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                {
                    if (SelectedDevice.Module.IsParallelUnit && SelectedDevice.Module.IsSeriesConnection)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    else
                    {
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CV);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCP_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVCP);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CPCV_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CPCV);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_SER_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVSerResistance);
                        }
                    }
                }
                else
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.CC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CC);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCV_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CCCV);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCP_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CCCP);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                    }
                }
            }
            else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
            {
                // ELOAD replaces the series-resistance mode with CRCV on the voltage side and adds
                // CRCC on the current side.
                if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                {
                    if (SelectedDevice.Module.IsParallelUnit && SelectedDevice.Module.IsSeriesConnection)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    else
                    {
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CV);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CRCV_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CRCV);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCP_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CVCP);
                        }
                        if (SelectedDevice.Module.MiBEAMOptionParams.CPCV_Applicable)
                        {
                            ApplicableRegSettings.Add(RegulationModeEnum.CPCV);
                        }
                    }
                }
                else
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.CC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CC);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCV_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CCCV);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CRCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CRCC);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCP_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CCCP);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                    }
                }
            }
            else
            {
                // Any operating mode other than bi_DIR, SOURCE and ELOAD ignores programmingtype
                // entirely. It uses one combined set drawn from CV, CVCC, CRCC and CPCC, again
                // reduced to CV alone for a parallel and series-connected unit.
                if (SelectedDevice.Module.IsParallelUnit && SelectedDevice.Module.IsSeriesConnection)
                {
                    ApplicableRegSettings.Add(RegulationModeEnum.CV);
                }
                else
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CRCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CRCC);
                    }
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable)
                    {
                        ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                    }
                }
            }
            // Dispatcher.Invoke runs the block synchronously on the UI thread, so this method does
            // not return until the mode flags, the device read and the list-box refresh have all
            // finished.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SelectedDevice.Module.RegModes.ForEach(x => x.IsApplicable = false);
                // Each mode's IsApplicable becomes membership in the computed list. For example, a
                // list of {CV, CVCC} leaves those two true and every other mode false. An empty
                // list marks all modes not applicable.
                SelectedDevice.Module.RegModes.ForEach(x => x.IsApplicable = ApplicableRegSettings.Contains(x.ModeEnum));
                // Asks the device for its active mode name using the OutputProtectionMode command,
                // with no cancellation possible. The name is compared with RegMode.Name below.
                var SelectedRegulationMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.OutputProtectionMode, CancellationToken.None);
                // The demo-only condition means a real device keeps its current regulation mode
                // even when it is no longer applicable; only a demo device is forced onto a
                // fallback. RegMode is checked for null before IsApplicable and Name are read.
                if (SelectedDevice.Module.RegMode != null && !SelectedDevice.Module.RegMode.IsApplicable && SelectedDevice.Module.RegMode.Name != SelectedRegulationMode && SelectedDevice.IsDemoDevice)
                {
                    // The fallback depends on programmingtype. VOLTAGE falls back to CVCC and
                    // CURRENT falls back to CCCV. Any other type leaves RegMode unchanged.
                    // FirstOrDefault sets RegMode to null when RegModes has no entry for the
                    // fallback mode.
                    if (SelectedDevice.Module.RegMode != null)
                    {
                        if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                        {
                            SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.ModeEnum == RegulationModeEnum.CVCC);
                        }
                        else if (programmingtype == ProgrammingTypeEnum.CURRENT)
                        {
                            SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.ModeEnum == RegulationModeEnum.CCCV);
                        }
                    }
                }
                // The Update flag is raised before UpdateRegulationModeListBox runs, so that call
                // sees the request.
                updateRegulationModeListbox.Update = true;
                UpdateRegulationModeListBox();
            }));
        }
        /// <summary>
        /// Sets IsJustRead on every battery-test, battery-sim and PV-sim parameter of the module,
        /// whichever operating mode is active. ReadStedyStateSettings calls it before any
        /// mode-specific read.
        /// </summary>
        private void UpdateIsJustRead()
        {
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead = true;
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead = true;
            SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead = true;
            SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead = true;


            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead = true;
            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead = true;
            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.IsJustRead = true;
            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.IsJustRead = true;

            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;

            SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead = true;


            // InitialCapacity is the last battery-test parameter flagged; the battery-sim
            // parameters follow.
            SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = true;


            SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead = true;

            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = true;

            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead = true;

            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead = true;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead = true;

            // The PV parameters flagged here are separate from the curve-type entries. Those
            // curve-type entries are cleared again in the PVSIM branch of ReadStedyStateSettings.
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTechnologyType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.βv.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.βp.IsJustRead = true;


            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;

        }
        /// <summary>
        /// Top-level read of the steady-state settings. It starts the status stopwatch, calls
        /// Initialize, and proceeds only if the current operating mode is applicable. It then flags
        /// the parameters and runs the reader for the active mode. The ifs are independent, but
        /// since they all test one ModeEnum value, at most one branch runs. Any exception is logged
        /// at Error severity and swallowed, which skips the remaining reads.
        /// </summary>
        private void ReadStedyStateSettings()
        {
            try
            {

                // The stopwatch is started before Initialize and is not stopped anywhere in this
                // method.
                updateStatusStopWatch.Start();
                Initialize();
                // When the mode is not applicable, nothing is read and the IsJustRead flags are
                // left untouched.
                if (SelectedDevice.Module.OperatingMode.IsApplicable)
                {
                    UpdateIsJustRead();
                    var Operatingmode = SelectedDevice.Module.OperatingMode;

                    // SOURCE, bi_DIR and ELOAD share one read path.
                    if (Operatingmode.ModeEnum == OperatingModeEnum.SOURCE || Operatingmode.ModeEnum == OperatingModeEnum.bi_DIR || Operatingmode.ModeEnum == OperatingModeEnum.ELOAD)
                    {
                        SourceModeReadSettings();
                    }
                    if (Operatingmode.ModeEnum == OperatingModeEnum.BATSIM)
                    {
                        BatterySimModeReadSettings();
                    }
                    if (Operatingmode.ModeEnum == OperatingModeEnum.BATTEST)
                    {
                        BatteryTestModeReadSettings();
                    }
                    // PV-sim curve data is read only in standard mode. Otherwise the PVSIM mode
                    // reads nothing here.
                    if (Operatingmode.ModeEnum == OperatingModeEnum.PVSIM && IsStandardMode)
                    {
                        // Both sides are lower-cased, so the curve-type name matches "SNL" in any
                        // letter case.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                        {
                            // The curve counts as not selected only when the device reply contains
                            // the not-selected phrase, ignoring case. Any other reply, whatever
                            // its text, sets SourceCurveSelected to true.
                            if (ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveSelection).ToLowerInvariant().Contains("SNL Curve Not Selected".ToLowerInvariant()))
                                SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = false;
                            else
                                SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;

                            ReadSNLData();
                        }
                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "en50530".ToLowerInvariant())
                        {
                            // For EN50530 the standard coefficients are read before the curve
                            // data.
                            getStandardCoefficients();
                            getEn50530Data();
                        }
                        // Once the curve data has been read, the curve types and the selected
                        // curve type have their IsJustRead flag cleared. This happens only in the
                        // standard-mode PVSIM path.
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = false);
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Read settings - " + ex.Message);
            }

        }
        /// <summary>
        /// Fills the steady-state parameter ranges by sending one device query per bound, in
        /// sequence. Rating values are copied from the hard limits, so each copy must come after
        /// the read it depends on.
        /// </summary>
        private void getSteadyStateMinandMaxValues()
        {
            SelectedDevice.Module.Volt.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMin);
            SelectedDevice.Module.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
            // Copies the hard voltage maximum just read. For example, a max of 80 gives
            // Rating.Volt = 80, which also becomes the soft-limit maximum further down.
            SelectedDevice.Module.Rating.Volt = SelectedDevice.Module.Volt.MaxValue;
            SelectedDevice.Module.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
            SelectedDevice.Module.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
            SelectedDevice.Module.VoltLowLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMax);
            SelectedDevice.Module.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
            SelectedDevice.Module.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
            SelectedDevice.Module.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
            // Rating takes both ends of the current hard range: Curr uses the maximum and CurrNeg
            // uses the minimum.
            SelectedDevice.Module.Rating.Curr = SelectedDevice.Module.Curr.MaxValue;
            SelectedDevice.Module.Rating.CurrNeg = SelectedDevice.Module.Curr.MinValue;
            SelectedDevice.Module.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentPositiveLimitMin);
            SelectedDevice.Module.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentPositiveLimitMax);
            SelectedDevice.Module.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimitMin);
            SelectedDevice.Module.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimitMax);
            SelectedDevice.Module.Power.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin); 
            SelectedDevice.Module.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
            // Power rating works like current: Power uses the hard maximum and PowerNeg uses the
            // hard minimum.
            SelectedDevice.Module.Rating.Power = SelectedDevice.Module.Power.MaxValue;
            SelectedDevice.Module.Rating.PowerNeg = SelectedDevice.Module.Power.MinValue;
            SelectedDevice.Module.PowerPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerPositiveLimitMin);
            SelectedDevice.Module.PowerPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerPositiveLimitMax);
            SelectedDevice.Module.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerNegativeLimitMin);
            SelectedDevice.Module.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerNegativeLimitMax);
            SelectedDevice.Module.SeriesResistance.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistanceMin);
            SelectedDevice.Module.SeriesResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistanceMax);
            SelectedDevice.Module.SinkResistance.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistanceMin);
            SelectedDevice.Module.SinkResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistanceMax);
            SelectedDevice.Module.OVP.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMin);
            SelectedDevice.Module.OVP.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMax);
            SelectedDevice.Module.OCP_Positive.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMin);
            SelectedDevice.Module.OCP_Positive.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMax);
            // This pair queries Max before Min, unlike the others. Only the query order differs;
            // each bound still gets its own command.
            SelectedDevice.Module.OCP_Negative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMax);
            SelectedDevice.Module.OCP_Negative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMin);
            // The voltage soft limit is not queried from the device. Its range runs from a fixed 0
            // up to the rated voltage derived above, so it must run after Rating.Volt is set.
            SelectedDevice.Module.VoltSoftLimit.MaxValue = SelectedDevice.Module.Rating.Volt;
            SelectedDevice.Module.VoltSoftLimit.MinValue = 0;
        }
        /// <summary>
        /// Reads the battery-simulation parameter ranges, but only when the selected profile has a
        /// non-empty name. Otherwise no query is sent and the existing ranges stay as they are.
        /// </summary>
        private void getBatSimMinandMAxValues()
        {
            if (!string.IsNullOrEmpty(SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name))
            {
                // Full and empty voltage use the same BatSimVoltage max/min commands, so both end
                // up with the same range, and each query is sent twice.
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMax);
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMin);

                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMax);
                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimVoltageMin);

                // The remaining parameters each have their own max/min command pair, read max
                // first and then min.
                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesResistanceMax);
                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesResistanceMin);
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacityMax);
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacityMin);
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrentMax);
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrentMin);
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrentMax);
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrentMin);
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSOCMax);
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSOCMin);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMin);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHighMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHighMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLowMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLowMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHighMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHighMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLowMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLowMin);
            }
        }
        #endregion
    }
}

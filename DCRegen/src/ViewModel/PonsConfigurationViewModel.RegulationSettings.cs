/*
 * Works out which regulation modes the selected device may use, refreshes PONS list-box settings
 * from the device, restores PONS defaults after a confirmation, and loads limits and setpoints for
 * a programming type. UpdateRegulationSettings builds the allowed-mode list from the operating
 * mode, the programming type, the parallel/series state and per-mode applicability flags. It then
 * marks every RegModes entry on the UI thread, may pick a fallback mode for demo devices, and
 * raises the UpdateRegMode flag. UpdateUIListBoxSettings consumes one-shot update flags: for each
 * flag that is set it clears it, reads the matching command and passes the reply to UpdateValue,
 * and some flags also pull in related settings. loadData reads hard limits first and then the
 * values for one programming type, setting IsJustRead around each Value write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DCRegen.Models;
using DCRegen.Utility;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    internal partial class PonsConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Collects the allowed modes in a local list on the calling thread, then applies them to
        /// SelectedDevice.Module.Pons.RegModes inside a Dispatcher.Invoke. The list is only used
        /// through Contains, so the order in which modes are added does not matter, and adding a
        /// mode twice would have no effect.
        /// </summary>
        public void UpdateRegulationSettings(ProgrammingTypeEnum programmingtype)
        {

            // Holds the modes allowed for the current operating mode and programming type; if no
            // flag is true it stays empty and every RegModes entry ends up not applicable.
            List<RegulationModeEnum> ApplicableRegSettings = new();

            // The operating mode is checked first and the programming type second, so each
            // operating mode has its own voltage and current mode sets.
            if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.AUTOMATIC)
            {
                if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                {
                    // A unit that is both parallel and series connected gets CV alone, and the
                    // MiBEAMOptionParams flags are not consulted at all.
                    if ((SelectedDevice.Module.IsParallelUnit) && (SelectedDevice.Module.IsSeriesConnection))
                    {
                        // Parallel and Series Mode Device, only CV is applicable
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    else
                    {
                        //Parallel and Auto Mode or Series Mode or Individual Mode
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CV);
                        // Each mode is added only when its own applicability flag is true; for
                        // example, with only CV_Applicable and CVCC_Applicable true, the list
                        // becomes CV and CVCC.
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                        // The AUTOMATIC voltage set can include CVSerResistance but not CPCV,
                        // unlike SOURCE.
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_SER_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVSerResistance);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCP_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCP);
                    }
                }
                else
                {
                    // Any programming type other than VOLTAGE lands in this branch, so CURRENT and
                    // any other enum value both get the current-led modes.
                    if (SelectedDevice.Module.MiBEAMOptionParams.CC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CC);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CCCV);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCP_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CCCP);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                }
            }
            //Source
            else if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
            {
                // SOURCE uses the same structure as AUTOMATIC, and its voltage set also offers
                // CPCV.
                if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                {
                    if ((SelectedDevice.Module.IsParallelUnit) && (SelectedDevice.Module.IsSeriesConnection))
                    {
                        // Parallel and Series Mode Device, only CV is applicable
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    else
                    {
                        //Parallel and Auto Mode or Series Mode or Individual Mode
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CV);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCP_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCP);
                        // CPCV is offered in SOURCE and ELOAD voltage programming, but not in
                        // AUTOMATIC.
                        if (SelectedDevice.Module.MiBEAMOptionParams.CPCV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CPCV);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_SER_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVSerResistance);
                    }
                }
                else
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.CC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CC);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CCCV);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCP_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CCCP);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                }
            }
            //Load
            else if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
            {
                // ELOAD adds the resistance-based modes: CRCV in the voltage set and CRCC in the
                // current set.
                if (programmingtype == ProgrammingTypeEnum.VOLTAGE)
                {
                    if ((SelectedDevice.Module.IsParallelUnit) && (SelectedDevice.Module.IsSeriesConnection))
                    {
                        // Parallel and Series Mode Device, only CV is applicable
                        ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    }
                    else
                    {
                        //Parallel and Auto Mode or Series Mode or Individual Mode
                        if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CV);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CVCP_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCP);
                        if (SelectedDevice.Module.MiBEAMOptionParams.CPCV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CPCV);
                        // In ELOAD, CRCV replaces CVSerResistance, which the ELOAD voltage set
                        // never includes.
                        if (SelectedDevice.Module.MiBEAMOptionParams.CRCV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CRCV);
                    }
                }
                else
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.CC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CC);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CCCV);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CCCP_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CCCP);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                    // Only ELOAD offers CRCC when the programming type is not VOLTAGE.
                    if (SelectedDevice.Module.MiBEAMOptionParams.CRCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CRCC);
                }

            }
            else
            {
                // Parallel and Series Mode Device, only CV is applicable
                if ((SelectedDevice.Module.IsParallelUnit) && (SelectedDevice.Module.IsSeriesConnection))
                    ApplicableRegSettings.Add(RegulationModeEnum.CV);
                else
                {
                    //Parallel and Auto Mode or Series Mode or Individual Mode
                    if (SelectedDevice.Module.MiBEAMOptionParams.CV_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CV);
                    // Any other operating mode ignores programmingtype and uses one mixed set of
                    // CV, CVCC, CRCC and CPCC.
                    if (SelectedDevice.Module.MiBEAMOptionParams.CVCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CVCC);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CRCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CRCC);
                    if (SelectedDevice.Module.MiBEAMOptionParams.CPCC_Applicable) ApplicableRegSettings.Add(RegulationModeEnum.CPCC);
                }
            }

            // Invoke runs the delegate synchronously on the UI thread, so this method returns only
            // after the flags, the fallback selection and the list-box refresh have finished.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {

                // Every entry is cleared first, then set from membership in the list, so every
                // entry ends with IsApplicable equal to whether its ModeEnum was collected.
                SelectedDevice.Module.Pons.RegModes.ForEach(x => x.IsApplicable = false);
                // Example: AUTOMATIC, VOLTAGE, not parallel-series, with CV_Applicable and
                // CVCC_Applicable true, leaves only the CV and CVCC entries applicable.
                SelectedDevice.Module.Pons.RegModes.ForEach(x => x.IsApplicable = ApplicableRegSettings.Contains(x.ModeEnum));

                //Read
                string value = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.PonsoutputProtFold, System.Threading.CancellationToken.None);

                //If Control Mode is Not Applicable
                if ((!SelectedDevice.Module.Pons.RegMode!.IsApplicable) && (SelectedDevice.Module.Pons.RegMode.Name != value) && (SelectedDevice.IsDemoDevice))
                {
                    // The fallback is used only on demo devices when the current mode became
                    // inapplicable and its Name differs from the value just read. A VOLTAGE type
                    // selects the CVCC entry. The CVCC entry is not checked for applicability, and
                    // FirstOrDefault sets RegMode to null if RegModes has no CVCC entry.
                    if (programmingtype == ProgrammingTypeEnum.VOLTAGE && SelectedDevice.Module.Pons.RegMode != null)
                    {
                        //Set Control Mode Back To CVCC
                        SelectedDevice.Module.Pons.RegMode = SelectedDevice.Module.Pons.RegModes.FirstOrDefault(x => x.ModeEnum == RegulationModeEnum.CVCC);
                    }
                    else if (programmingtype == ProgrammingTypeEnum.CURRENT)
                    {
                        // The CURRENT type falls back to the CCCV entry. Any programming type that
                        // is neither VOLTAGE nor CURRENT keeps the inapplicable mode.
                        SelectedDevice.Module.Pons.RegMode = SelectedDevice.Module.Pons.RegModes.FirstOrDefault(x => x.ModeEnum == RegulationModeEnum.CCCV);
                    }
                }

                // Raising this flag makes the next UpdateUIListBoxSettings call reread the
                // regulation mode command and update control visibility.
                UpdateRegMode.Update = true;
                // Runs last, after the applicability flags and any fallback selection are in
                // place.
                UpdateRegulationModeListBox();
            }));
        }

        /// <summary>
        /// Each block clears its flag before reading, so a read that throws leaves the flag cleared
        /// and that setting is not retried on the next call. The blocks run in a fixed order, so
        /// with several flags set, remote inhibit state can be read more than once in one call.
        /// </summary>
        public void UpdateUIListBoxSettings()
        {
            if (UpdateOutputSense.Update)
            {
                UpdateOutputSense.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsoutputSense);
                UpdateValue(Value, CommandNames.PonsoutputSense);
            }

            if (UpdateACInput.Update)
            {
                UpdateACInput.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsACInputConfig);
                UpdateValue(Value, CommandNames.PonsACInputConfig);
            }

            if (UpdateRegMode.Update)
            {
                UpdateRegMode.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsoutputProtFold);
                UpdateValue(Value, CommandNames.PonsoutputProtFold);
                // Runs after UpdateValue has received the regulation mode reply, so the visibility
                // refresh sees the value just read.
                UpdateControlVisiblity();
            }

            if (UpdateProgType.Update)
            {
                // This is the only block with a try; an exception from the read or from
                // UpdateValue is logged as Fatal and does not stop the blocks that follow.
                try
                {
                    UpdateProgType.Update = false;
                    string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOutputProgType);
                    UpdateValue(Value, CommandNames.PonsOutputProgType);
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Fatal, "Error While Programming Type Property Changed - " + ex.Message);
                }
            }

            if (UpdateRemoteInhibitMode.Update)
            {
                UpdateRemoteInhibitMode.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitMode);
                UpdateValue(Value, CommandNames.PonsRemoteInhibitMode);

                // Comparison is case-insensitive and uses Contains, so any reply containing "off"
                // anywhere skips the inhibit type and state reads.
                if (!Value.ToLowerInvariant().Contains("off".ToLowerInvariant()))
                {
                    string TempValue = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitType);
                    // IsJustRead is set only for the duration of the UpdateValue call and is reset
                    // right after.
                    SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead = true;
                    UpdateValue(TempValue, CommandNames.PonsRemoteInhibitType);
                    SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead = false;

                    string TempValue1 = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitState);
                    SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = true;
                    UpdateValue(TempValue1, CommandNames.PonsRemoteInhibitState);
                    SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = false;
                }
                // RemoteInhibitMode.IsJustRead is reset here whether or not the type and state
                // were read.
                SelectedDevice.Module.Pons.RemoteInhibitMode.IsJustRead = false;
            }

            if (UpdateRemoteInhibitType.Update)
            {
                UpdateRemoteInhibitType.Update = false;
                // A type refresh also rereads the inhibit state. The type's IsJustRead stays true
                // until after the state has been applied, so the two brackets nest.
                string TempValue = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitType);
                SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead = true;
                UpdateValue(TempValue, CommandNames.PonsRemoteInhibitType);
                string TempValue1 = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitState);
                SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = true;
                UpdateValue(TempValue1, CommandNames.PonsRemoteInhibitState);
                SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = false;
                SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead = false;
            }

            if (UpdateRemoteInhibitState.Update)
            {
                UpdateRemoteInhibitState.Update = false;
                // Refreshes only the inhibit state; the mode and type blocks above refresh it as
                // well when their own flags are set.
                string TempValue = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitState);
                SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = true;
                UpdateValue(TempValue, CommandNames.PonsRemoteInhibitState);
                SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = false;
            }

            if (UpdatePolarityState.Update)
            {
                UpdatePolarityState.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsPolarityRelay);

                // PolarityState is marked as just read only around its UpdateValue call.
                SelectedDevice.Module.Pons.PolarityState.IsJustRead = true;
                UpdateValue(Value, CommandNames.PonsPolarityRelay);
                SelectedDevice.Module.Pons.PolarityState.IsJustRead = false;
            }

            if (UpdateIsolationRelayState.Update)
            {
                UpdateIsolationRelayState.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsIsolationRelay);
                UpdateValue(Value, CommandNames.PonsIsolationRelay);
            }

            if (UpdateVoltExtRefMode.Update)
            {
                UpdateVoltExtRefMode.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProgMode);
                UpdateValue(Value, CommandNames.PonsVoltProgMode);
            }

            if (UpdateCurrExtRefMode.Update)
            {
                UpdateCurrExtRefMode.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsCurrentProgMode);

                // The sources are updated only when the device reports the external reference mode
                // ("Ext", in any letter case). Any other reply leaves the sources untouched; the
                // current mode is always taken from the reply.
                if (Value.ToString().ToLowerInvariant() == ExtRefModeEnum.Ext.ToString().ToLowerInvariant())
                {
                    // With an "Ext" reply in ELOAD or AUTOMATIC, the Curr source is marked not
                    // applicable and every other current source is marked applicable.
                    if ((SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD) || (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.AUTOMATIC))
                    {
                        SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources.ForEach(x =>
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
                        // In every other operating mode, all current sources are marked
                        // applicable.
                        SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources.ForEach(x =>
                        {
                            x.IsApplicable = true;
                        });
                    }
                }

                // Runs after the source list has been adjusted, so the mode is applied with the
                // new applicability already set.
                UpdateValue(Value, CommandNames.PonsCurrentProgMode);
            }

            if (UpdateOVPExtRefMode.Update)
            {
                UpdateOVPExtRefMode.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProtProgMode);
                UpdateValue(Value, CommandNames.PonsVoltProtProgMode);
            }

            if (UpdateVoltExtRefSource.Update)
            {
                UpdateVoltExtRefSource.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProgSource);
                UpdateValue(Value, CommandNames.PonsVoltProgSource);
            }

            if (UpdateCurrExtRefSource.Update)
            {
                UpdateCurrExtRefSource.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PonsCurrentProgSource);
                UpdateValue(Value, CommandNames.PonsCurrentProgSource);
            }

            if (UpdateParallelOperatingMode.Update)
            {
                UpdateParallelOperatingMode.Update = false;
                // Parallel operating mode is read through its own flag only; no other block here
                // reads it.
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PONSSystemParallelMode);
                UpdateValue(Value, CommandNames.PONSSystemParallelMode);
            }

            if (UpdateChassisType.Update)
            {
                UpdateChassisType.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PONSChassisType);
                // The chassis reply is passed to UpdateValue before ChassisType.ModeEnum is
                // checked, so the series-mode check sees the chassis type just read.
                UpdateValue(Value, CommandNames.PONSChassisType);

                // Series mode is read here only for chassis types other than ST.
                if (SelectedDevice.Module.Pons.ChassisType.ModeEnum != ChassisTypeEnum.ST)
                {
                    string Temp = ReadValue.ReadString(SelectedDevice, CommandNames.PONSSeriesMode);
                    UpdateValue(Temp, CommandNames.PONSSeriesMode);
                }
            }

            // This block is separate from the chassis block, so with both flags set on a non-ST
            // chassis, series mode is read twice in one call.
            if (UpdateSeriesMode.Update)
            {
                UpdateSeriesMode.Update = false;
                string Value = ReadValue.ReadString(SelectedDevice, CommandNames.PONSSeriesMode);
                UpdateValue(Value, CommandNames.PONSSeriesMode);
            }
        }
        /// <summary>
        /// Only shows a YES/NO confirmation; nothing is written to the device until
        /// OnConfirmationRestoreWindowClosed receives a true result.
        /// </summary>
        private void OnRestorePonsDefault()
        {

            string Content = "PONS values will be reset to defaults" + Environment.NewLine + "Do you want to Continue";

            DialogParameters parameters = new()
            {
                Content = Content,
                OkButtonContent = "YES",
                CancelButtonContent = "NO"
            };
            // The close handler is attached before the dialog is shown, so it is in place for the
            // close.
            parameters.Closed += OnConfirmationRestoreWindowClosed;
            parameters.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
            RadWindow.Confirm(parameters);
        }

        private void OnConfirmationRestoreWindowClosed(object? sender, WindowClosedEventArgs e)
        {
            
            // DialogResult is a nullable bool, so both NO (false) and a close without a choice
            // (null) leave the device untouched.
            if (e.DialogResult == true)
            {
                // Sends the PONS defaults command for this device's chassis address, then rereads
                // all settings so the view shows the values after the reset.
                SelectedDevice.CommunicationService!.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsDefaults, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                ReadSettings();
            }
        }

        /// <summary>
        /// The hard-limit ranges are read first for every programming type. A type that is neither
        /// VOLTAGE nor CURRENT loads only these six hard limits.
        /// </summary>
        private void loadData(ProgrammingTypeData programmingType)
        {
            // These ranges come from the device's hard-limit queries; the VOLTAGE branch later
            // overwrites the Volt range.
            SelectedDevice.Module.Pons.Volt.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSVoltageHardLimitMin);
            SelectedDevice.Module.Pons.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSVoltageHardLimitMax);
            SelectedDevice.Module.Pons.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSCurrentHardLimitMin);
            SelectedDevice.Module.Pons.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSCurrentHardLimitMax);
            SelectedDevice.Module.Pons.Power.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSPowerHardLimitMin);
            SelectedDevice.Module.Pons.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSPowerHardLimitMax);
            
            if (programmingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
            {
                // The soft limit is read before Volt because it becomes Volt's upper bound.
                SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = true;
                SelectedDevice.Module.Pons.VoltSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageSoftLimit);
                SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = false;
                // In VOLTAGE mode the Volt range is replaced by zero up to the soft limit.
                // Example: a hard maximum of 60 and a soft limit of 40 give Volt a range of 0 to
                // 40.
                SelectedDevice.Module.Pons.Volt.MinValue = 0d;
                SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;

                SelectedDevice.Module.Pons.Volt.IsJustRead = true;
                SelectedDevice.Module.Pons.Volt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltage);
                SelectedDevice.Module.Pons.Volt.IsJustRead = false;
                // MaxValue is assigned again after the Value write, leaving Volt's maximum at the
                // soft limit once the setpoint has been applied.
                SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;

                // Updating Positive Current Limit
                SelectedDevice.Module.Pons.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMin);
                // The positive current limit's range is set before its Value is written.
                SelectedDevice.Module.Pons.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMax);
                SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);
                SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = false;

                // The negative current limit is read only in AUTOMATIC operating mode; in other
                // modes CurrNegativeLim keeps whatever it held before.
                if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.AUTOMATIC)
                {
                    // Updating Negative Current Limit
                    SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                    SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;
                }

                // The voltage high and low limits and the series resistance are loaded in VOLTAGE
                // mode only when the regulation mode is CVSerResistance.
                if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance)
                {
                    SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                    SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                    // The low limit's maximum is copied from the high limit's maximum rather than
                    // read from the device, so both share one upper bound.
                    SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                    SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                    // Only the maximum of SeriesResistance is read here; its minimum is left as it
                    // was.
                    SelectedDevice.Module.Pons.SeriesResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistanceMax);
                    SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = true;
                    SelectedDevice.Module.Pons.SeriesResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistance);
                    SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = false;
                }
            }
            else if (programmingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
            {
                // In CURRENT mode the high and low soft limits are read, but Curr keeps the
                // hard-limit range set above and is not bounded by them here.
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = true;
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitHigh);
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = false;
                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = true;
                SelectedDevice.Module.Pons.CurrSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitLow);
                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = false;

                SelectedDevice.Module.Pons.Curr.IsJustRead = true;
                SelectedDevice.Module.Pons.Curr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrent);
                SelectedDevice.Module.Pons.Curr.IsJustRead = false;
                // Unlike VOLTAGE mode, CURRENT mode always loads the voltage high and low limits,
                // whatever the regulation mode.
                SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
                SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                // As in the VOLTAGE branch, VoltLowLim takes its maximum from
                // VoltHighLim.MaxValue, which was read just before.
                SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);


            }
        }
    }
}

/*
 * Polls a device in battery-test mode on each live-update pass and copies its readings and
 * settings into the selected device's module model. For a demo device it also runs a small
 * simulation by writing values into the device's simulation parameter list, and later reads return
 * those values. Capacity, state of charge and, once a profile is loaded, elapsed time are read on
 * every pass. A slower block re-reads the regulation mode, battery type, profile-loaded flag and,
 * outside the sequence view, the full charge and discharge configuration. The test status string
 * is then turned into profile status, sub-status, sequence row states and a charging or
 * discharging status, and any exception is logged and ends the pass.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DeviceCommunication;
using System;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Diagrams.Core;
using Logger = DeviceCommunication.Logging.Logger;


namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Does nothing unless the module's operating mode is BATTEST. Reads and writes class state
        /// used across passes: updateStatusStopWatch, CancelLiveUpdateToken and the demo fields
        /// DemoCapacity, DemoBatTestET, DemoStopTime, DemoBatCurrent and DeltaVoltage.
        /// </summary>
        private void BatTestUpdateStatus()
        {
            // One try covers the whole pass, so an exception part-way through keeps the
            // assignments already made and skips everything after it.
            try
            {
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
                {
                    // Capacity is rounded to 3 decimals and state of charge to 2, so a reading of
                    // 12.34567 shows as 12.346. Math.Round with no mode rounds midpoints to even.
                    SelectedDevice.Module.BatteryTestDeviceModel.Capacity.Measurement = Math.Round((ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasCapacity, CancelLiveUpdateToken)), 3);
                    SelectedDevice.Module.BatteryTestDeviceModel.SOC.Value = Math.Round((ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasSOC, CancelLiveUpdateToken)), 2);
                    // BatterySimProfileLoaded is only refreshed inside the slower block further
                    // down, so this check uses the value stored by an earlier pass.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded)
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.ElapsedTime.Value = Math.Round((ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatTestTimeElapsed, CancelLiveUpdateToken)), 2);
                        // The elapsed seconds become a TimeSpan for display, so 3725 s becomes
                        // 01:02:05.
                        SelectedDevice.Module.BatteryTestDeviceModel.ElapsedRunningTime = TimeSpan.FromSeconds(SelectedDevice.Module.BatteryTestDeviceModel.ElapsedTime.Value);
                    }
                    // Demo only: sets the upper voltage limit and the simulated
                    // OutputProtectionMode from the battery mode and charge type the model holds
                    // at this point.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Charge)
                        {
                            if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.ModeEnum == BatteryTestChargeTypeEnum.CC)
                            {
                                // A CC charge uses ChargeVoltage as the high limit and writes "CC"
                                // as the simulated protection mode. The Where(...).ToArray()[0]
                                // lookups throw when no simulation parameter has that name, and
                                // the outer catch logs it.
                                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value);
                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.OutputProtectionMode.ToString()).ToArray()[0].Value = BatteryTestChargeTypeEnum.CC.ToString();
                            }
                            else
                            {
                                // Any charge type other than CC uses the module's rated voltage as
                                // the limit and writes "CC/CV".
                                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(SelectedDevice.Module.Rating.Volt);
                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.OutputProtectionMode.ToString()).ToArray()[0].Value = "CC/CV";
                            }
                        }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Discharge)
                        {
                            // Discharge uses DischargeVoltage as the limit and always reports CC.
                            SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.Value);
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.OutputProtectionMode.ToString()).ToArray()[0].Value = BatteryTestChargeTypeEnum.CC.ToString();
                        }

                    }
                    // The slow block runs when at least 5 s have passed since the stopwatch was
                    // last restarted below. It also runs on every pass when the device's
                    // StatusUpdateTimeInterval is 5 or more.
                    if (updateStatusStopWatch.Elapsed.TotalSeconds >= 5 || SelectedDevice.StatusUpdateTimeInterval>=5)
                    {
                        // The regulation mode reported by the device is matched by name against
                        // the module's RegModes list.
                        string RegModeResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.OutputProtectionMode, CancelLiveUpdateToken);

                        if (RegModeResponse != null || SelectedDevice.Module.RegMode.Name.ToUpper() != RegModeResponse.ToUpper())
                        {
                            // IsJustRead is raised on every RegModes entry before RegMode is
                            // replaced and lowered afterwards. FirstOrDefault compares names in
                            // lower case and yields null when no entry matches the response.
                            SelectedDevice.Module.RegModes.ForEach(x => x.IsJustRead = true);
                            SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant() == RegModeResponse.ToLowerInvariant());
                            SelectedDevice.Module.RegModes.ForEach(x => x.IsJustRead = false);
                        }

                        if (SelectedDevice.IsDemoDevice)
                        {
                            // A demo device copies the regulation mode just read into
                            // DeviceRegMode as well.
                            SelectedDevice.Module.DeviceRegMode = SelectedDevice.Module.RegMode;
                        }
                        // The selected battery type is matched case-insensitively against
                        // BatteryTestTypes. TempRegMode keeps the list's own spelling, or is null
                        // when nothing matches.
                        string RegMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatteryTestConfigSelect, CancelLiveUpdateToken);
                        string TempRegMode = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant() == RegMode.ToLowerInvariant());
                        // Real devices only. An unknown type leaves the selection unchanged.
                        if (TempRegMode != null && !SelectedDevice.IsDemoDevice)
                        {
                            // An empty selection takes the matched type. Otherwise the name is
                            // replaced only when it differs ignoring case, so a response differing
                            // only in case leaves the existing text.
                            if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name is null)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = TempRegMode;
                            }
                            if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name is not null)
                            {
                                if (TempRegMode.ToLowerInvariant() != SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name.ToLowerInvariant())
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = TempRegMode;
                                }
                            }

                        }
                        // A demo device reports a loaded profile as "1" and a real device as
                        // "loaded", compared in lower case. Any other answer clears
                        // BatterySimProfileLoaded.
                        string BatterySimProfileLoadRes = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatteryTestConfigLoad, CancelLiveUpdateToken);
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded = BatterySimProfileLoadRes.ToLowerInvariant() == "1";
                        }
                        else
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded = BatterySimProfileLoadRes.ToLowerInvariant() == "loaded";
                        }
                        // The full configuration is read back only when a profile is loaded and
                        // the sequence view is not.
                        if (SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded && !SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                        {
                            UpdateBatteryTestMode.Update = true;
                            if (UpdateBatteryTestMode.Update)
                            {
                                // Charge is the fallback, so a response matching neither branch
                                // below selects Charge.
                                var tempBatteryTestOperationType = BatteryTestOperatingModeEnum.Charge;
                                try
                                {
                                    UpdateBatteryTestMode.Update = false;
                                    string batteryTestOperationType = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatteryTestOperationType, CancelLiveUpdateToken);
                                    // Accepts either the numeric code or the word. The word is
                                    // trimmed and compared in upper case, so " discharge " selects
                                    // Discharge.
                                    if (batteryTestOperationType == "0" || batteryTestOperationType.ToUpper().Trim() == "CHARGE")
                                    {
                                        tempBatteryTestOperationType = BatteryTestOperatingModeEnum.Charge;
                                    }
                                    else if (batteryTestOperationType == "1" || batteryTestOperationType.ToUpper().Trim() == "DISCHARGE")
                                    {
                                        tempBatteryTestOperationType = BatteryTestOperatingModeEnum.Discharge;
                                    }

                                    // IsJustRead is raised on the current mode and on every list
                                    // entry before BatteryMode is replaced, then lowered on the
                                    // list and on the new mode. If no entry has the chosen enum,
                                    // BatteryMode becomes null and the next use throws, which the
                                    // catch below logs.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestmodes.ForEach(x => x.IsJustRead = true);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestmodes.FirstOrDefault(x => x.ModeEnum == tempBatteryTestOperationType);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestmodes.ForEach(x => x.IsJustRead = false);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.IsJustRead = false;
                                }
                                catch (Exception ex)
                                {
                                    // This inner catch only logs, so the charge type and the
                                    // numeric settings are still read when the operation type
                                    // fails.
                                    Logger.Log(Logger.LogSeverity.Error, $"Error While Battery Mode Live Update - {ex.Message}");
                                }
                            }

                            // CC is the fallback when the response maps to neither charge type.
                            var tempBatteryChargeType = BatteryTestChargeTypeEnum.CC;
                            try
                            {
                                string batteryTestChargeType = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatteryTestChargeType, CancelLiveUpdateToken);
                                string tBatteryTestChargeType = "";
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    // The demo reply can be the enum name "CCCV", compared
                                    // case-insensitively. It is rewritten to "CC/CV" so the same
                                    // test below recognises it.
                                    if (batteryTestChargeType.ToUpper() == BatteryTestChargeTypeEnum.CCCV.ToString().ToUpper())
                                    {
                                        tBatteryTestChargeType = "CC/CV";
                                    }
                                    else
                                    {
                                        tBatteryTestChargeType= batteryTestChargeType;
                                    }

                                }
                                else
                                {
                                   // A real device's reply is cut at its first "-" and trimmed, so
                                   // "CC/CV - x" gives "CC/CV".
                                   tBatteryTestChargeType= batteryTestChargeType.Split("-")[0].Trim();
                                }

                                // "0" or "CC" selects CC, and "1" or "CC/CV" selects CCCV, both
                                // compared in upper case after trimming.
                                if (tBatteryTestChargeType == "0" || tBatteryTestChargeType.ToUpper().Trim() == "CC")
                                {
                                    tempBatteryChargeType = BatteryTestChargeTypeEnum.CC;
                                }
                                else if (tBatteryTestChargeType == "1" || tBatteryTestChargeType.ToUpper().Trim() == "CC/CV")
                                {
                                    tempBatteryChargeType = BatteryTestChargeTypeEnum.CCCV;
                                }

                                // Same pattern as the battery mode above: IsJustRead is raised on
                                // the current charge type and on every list entry, the matching
                                // entry is assigned, and the flags are lowered. A null result
                                // throws on the last line and is logged by the catch below.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.ForEach(x => x.IsJustRead = true);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType = SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.FirstOrDefault(x => x.ModeEnum == tempBatteryChargeType);
                                SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.ForEach(x => x.IsJustRead = false);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.IsJustRead = false;
                            }
                            catch (Exception ex)
                            {
                                // Only logs, so the numeric settings below are still read when the
                                // charge type fails.
                                Logger.Log(Logger.LogSeverity.Error, $"Error While Battery Charge Type Live Update - {ex.Message}");
                            }

                            // Each setting below raises IsJustRead and then assigns the read
                            // value. This method does not lower the flag again for these settings.
                            SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryInitialCapacity, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryChargeStopCap, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryDischargeStopCap, CancelLiveUpdateToken);

                            // The stop time is also kept in DemoStopTime, which the demo
                            // simulation compares elapsed time against. A reading of 5400 s gives
                            // a StopTimeElapsed of 1:30:00.
                            double stopTimeSeconds = (DemoStopTime = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryStopTime, CancelLiveUpdateToken));
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed = TimeSpan.FromSeconds(stopTimeSeconds);

                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                            // The hours are the whole hours of the stop time, so a stop time of
                            // 90000 s (25 h) displays as 25:00:00. IsJustRead is set again before
                            // each component because the setter may reset it.
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.TotalHours;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Minutes;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Seconds;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = false;

                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead = true;
                            // ChargeVoltage also feeds the demo high-voltage limit and the CC/CV
                            // clamp in the simulation.
                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryChargeVolt, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryChargeCurr, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryTermCurr, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryChargeStopVolt, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryDischarVolt, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryDischarCurr, CancelLiveUpdateToken);

                            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatteryDisChargeStopVolt, CancelLiveUpdateToken);

                        }

                        // The stopwatch is restarted only after the slow block finishes. If an
                        // exception ends the pass before this line, the slow block runs again on
                        // the next pass.
                        updateStatusStopWatch.Restart();
                    }
                    // Status handling runs only while the sequence view is not loaded.
                    if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                    {
                        string batStatus;
                        // The status is comma-separated: the first part is the state and the
                        // second the stop reason. Later parts are "n/m" counters that the sequence
                        // handling reads.
                        string batteryTestStatus = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatteryTestStatus, CancelLiveUpdateToken);
                        // Demo only: if the output has been switched off while the simulated test
                        // still reports running, the simulated status becomes "ABORTED,None". That
                        // value is returned on a later read, and this pass keeps the string
                        // already read.
                        if (SelectedDevice.IsDemoDevice && !SelectedDevice.Module.OutputState.Value && batteryTestStatus.ToLower() == "running")
                        {
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,None";
                        }
                        // Matching upper-cases the text first, so "aborted" and "Aborted" both
                        // count. An aborted test clears both the profile-running and
                        // sequence-running flags.
                        if (batteryTestStatus.ToUpperInvariant().Contains("ABORTED"))
                        {
                            string[] statusParts = batteryTestStatus.Split(',');
                            SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = false;
                            SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = false;
                            // "NONE" anywhere in the status shows the first part, for example
                            // "ABORTED", with no sub-status. Otherwise the status is shown as
                            // "STOPPED" and the second part becomes the sub-status. A status
                            // without a comma makes statusParts[1] throw, and the outer catch logs
                            // it.
                            if (batteryTestStatus.ToUpperInvariant().Contains("NONE"))
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = statusParts[0];
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                            }
                            else
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = "STOPPED";
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = statusParts[1];
                                // The reason is upper-cased but not trimmed, so "ABORTED,STOP COND
                                // - TIME" shows "(Time)", while a space after the comma falls
                                // through to an empty sub-status.
                                switch (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToUpperInvariant())
                                {
                                    case "STOP COND - TERM CURR":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Termination Current)";
                                        break;
                                    case "STOP COND - CHARGE CAP":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Max Capacity Limit)";
                                        break;
                                    case "STOP COND - TIME":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Time)";
                                        break;
                                    case "STOP COND - CHARGE VOLT":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Max Voltage Limit)";
                                        break;
                                    case "STOP COND - DISCHARGE VOLT":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Min Voltage Limit)";
                                        break;
                                    case "STOP COND - DISCHARGE CAP":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Min Capacity Limit)";
                                        break;
                                    case "STOP COND - VOLT":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Voltage Limit)";
                                        break;
                                    case "STOP COND - CAP":
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Capacity Limit)";
                                        break;
                                    default:
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                                        break;
                                }
                                if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                                {
                                    // The fourth part is an "n/m" counter. Its first number is
                                    // used one-based, so "2/5" marks table row index 1 as Stopped.
                                    int TSSeqNum = Convert.ToInt32(statusParts[3].Split("/")[0]);
                                    SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[TSSeqNum - 1].Status = "Stopped";
                                }
                            }
                        }
                        else if (batteryTestStatus.ToUpperInvariant().Contains("Running".ToUpperInvariant()))
                        {
                            // Demo only: advances the simulation by one step on each pass in which
                            // the status reads running.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Charge)
                                {
                                    // The simulated current is set to the configured charge or
                                    // discharge current. In CC/CV charging a later line in the
                                    // same pass may overwrite it.
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value.ToString();
                                }
                                else
                                {
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value.ToString();
                                }

                                // DemoBatTestET counts running passes and is written out as the
                                // elapsed time, one count per pass.
                                DemoBatTestET++;

                                if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Charge)
                                {
                                    // Each pass adds ChargeCurrent/3600 to the simulated capacity,
                                    // so 10/3600 ≈ 0.00278 per pass and 36 passes add 0.1.
                                    double per_ET_cap = SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value / 3600;
                                    DemoCapacity += per_ET_cap;

                                    // SOC is capacity as a percentage of BatCapacityLimit, so 25
                                    // of 50 gives 50. The division is double, so a zero limit
                                    // gives Infinity or NaN rather than an exception.
                                    double demoSOC = (DemoCapacity * 100) / SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value;

                                    // SOC, capacity and elapsed time are written into the
                                    // simulation parameters, and the reads at the top of the next
                                    // pass return them.
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = demoSOC.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = DemoCapacity.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatTestTimeElapsed.ToString()).ToArray()[0].Value = DemoBatTestET.ToString();

                                    // A CC charge checks stop conditions in order: measured
                                    // voltage at or above the charge stop voltage, simulated
                                    // capacity at or above the charge stop capacity, then elapsed
                                    // time at or above DemoStopTime. The first one met clamps its
                                    // value, switches the output off and writes an aborted status,
                                    // which the mapping above turns into a label.
                                    if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.ModeEnum == BatteryTestChargeTypeEnum.CC)
                                    {
                                        // Volt.Measurement is the module's measured voltage, not
                                        // the voltage computed later in this pass.
                                        if (SelectedDevice.Module.Volt.Measurement >= SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value)
                                        {
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value.ToString();
                                            SelectedDevice.Module.OutputState.Value = false;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - CHARGE VOLT";
                                        }
                                        else if (DemoCapacity >= SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value)
                                        {
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value.ToString();
                                            SelectedDevice.Module.OutputState.Value = false;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - CHARGE CAP";
                                        }
                                        else if (SelectedDevice.Module.BatteryTestDeviceModel.ElapsedTime.Value >= DemoStopTime)
                                        {
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatTestTimeElapsed.ToString()).ToArray()[0].Value = DemoStopTime.ToString();
                                            SelectedDevice.Module.OutputState.Value = false;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - TIME";
                                        }
                                        else
                                        {
                                            // Voltage rises linearly with SOC: BatVoltageMin +
                                            // DeltaVoltage·SOC/100, so a minimum of 10, a delta of
                                            // 4 and an SOC of 50 give 12.
                                            double tempVolt = SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value + DeltaVoltage * (demoSOC / 100);
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = tempVolt.ToString();
                                        }
                                    }
                                    else
                                    {
                                        // A CC/CV charge checks capacity first, then measured
                                        // current at or below the termination current, then time.
                                        // It has no voltage stop.
                                        if (DemoCapacity >= SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value)
                                        {
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value.ToString();
                                            SelectedDevice.Module.OutputState.Value = false;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - CHARGE CAP";
                                        }
                                        else if (SelectedDevice.Module.Curr.Measurement <= SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value)
                                        {
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value.ToString();
                                            SelectedDevice.Module.OutputState.Value = false;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - TERM CURR";
                                        }
                                        else if (SelectedDevice.Module.BatteryTestDeviceModel.ElapsedTime.Value >= DemoStopTime)
                                        {
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatTestTimeElapsed.ToString()).ToArray()[0].Value = DemoStopTime.ToString();
                                            SelectedDevice.Module.OutputState.Value = false;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - TIME";
                                        }
                                        else
                                        {
                                            double tempVolt = SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value + DeltaVoltage * (demoSOC / 100);
                                            // Once the linear voltage would reach ChargeVoltage,
                                            // the voltage is held at ChargeVoltage and
                                            // DemoBatCurrent drops by 0.25 on each pass. The
                                            // measured current then falls until the
                                            // termination-current check above stops the test, for
                                            // example 10 → 9.75 → 9.5.
                                            if (tempVolt >= SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value)
                                            {
                                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value.ToString();
                                                DemoBatCurrent = DemoBatCurrent - 0.25;
                                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = (DemoBatCurrent).ToString();
                                            }
                                            else
                                            {
                                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = tempVolt.ToString();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Discharge subtracts DischargeCurrent/3600 from the simulated
                                    // capacity on each pass.
                                    double per_ET_cap = SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value / 3600;
                                    DemoCapacity -= per_ET_cap;

                                    double demoSOC = (DemoCapacity * 100) / SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value;

                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = demoSOC.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = DemoCapacity.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatTestTimeElapsed.ToString()).ToArray()[0].Value = DemoBatTestET.ToString();

                                    // Discharge stop order: measured voltage at or below the
                                    // discharge stop voltage, then capacity at or below the
                                    // discharge stop capacity, then time.
                                    if (SelectedDevice.Module.Volt.Measurement <= SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value)
                                    {
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value.ToString();
                                        SelectedDevice.Module.OutputState.Value = false;
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - DISCHARGE VOLT";
                                    }
                                    else if (DemoCapacity <= SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.Value)
                                    {
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.Value.ToString();
                                        SelectedDevice.Module.OutputState.Value = false;
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - DISCHARGE CAP";
                                    }
                                    else if (SelectedDevice.Module.BatteryTestDeviceModel.ElapsedTime.Value >= DemoStopTime)
                                    {
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatTestTimeElapsed.ToString()).ToArray()[0].Value = DemoStopTime.ToString();
                                        SelectedDevice.Module.OutputState.Value = false;
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,STOP COND - TIME";
                                    }
                                    else
                                    {
                                        // Uses the same linear model as charging, so the voltage
                                        // falls as SOC drops.
                                        double tempVolt = SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value + DeltaVoltage * (demoSOC / 100);
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = tempVolt.ToString();
                                    }
                                }
                            }

                            // Outside the sequence view the whole status string is shown as the
                            // profile status.
                            if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = batteryTestStatus;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                            }
                            else
                            {
                                // In the sequence view the third and fourth parts are "n/m"
                                // counters whose first numbers are used as zero-based row indexes.
                                // Negative values are clamped to 0, that row is marked Running and
                                // every earlier row Done, so "RUNNING,x,2/5,1/3" marks table rows
                                // 0–1 Done and row 2 Running. A counter that is not a number, or
                                // an index past the collection's end, throws and the outer catch
                                // logs it.
                                string[] sequenceStatus = batteryTestStatus.Split(',');
                                int[] sequenceNum = new int[2];
                                SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = sequenceStatus[0];
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                                sequenceNum[0] = Convert.ToInt32(sequenceStatus[2].Split("/")[0]);
                                sequenceNum[1] = Convert.ToInt32(sequenceStatus[3].Split("/")[0]);
                                if (sequenceNum[0] <= 0)
                                {
                                    sequenceNum[0] = 0;
                                }

                                if (sequenceNum[1] <= 0)
                                {
                                    sequenceNum[1] = 0;
                                }

                                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[sequenceNum[0]].Status = "Running";
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[sequenceNum[1]].Status = "Running";

                                if (sequenceNum[0] >= 1)
                                {
                                    for (int j = 0; j < sequenceNum[0]; j++)
                                    {
                                        SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[j].Status = "Done";
                                    }
                                }

                                if (sequenceNum[1] >= 1)
                                {
                                    for (int i = 0; i < sequenceNum[1]; i++)
                                    {
                                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[i].Status = "Done";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any status that is neither aborted nor running clears the
                            // profile-running flag and is shown as it was read.
                            SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = false;
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = batteryTestStatus;
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = false;
                            }
                        }
                        // When no profile is running, a demo device shows CHARGING and a real
                        // device shows IDLE.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            batStatus = BatterySOCStatusEnum.CHARGING.ToString();
                        }
                        else
                        {
                            batStatus = BatterySOCStatusEnum.IDLE.ToString();
                        }
                        // While a profile runs, the sign of the measured current decides the
                        // status: -2.5 gives DISCHARGING, 0 also gives DISCHARGING, and any
                        // positive value gives CHARGING.
                        if (SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning)
                        {
                            if (SelectedDevice.Module.Curr.Measurement <= 0)
                            {
                                batStatus = BatterySOCStatusEnum.DISCHARGING.ToString();
                            }
                            else
                            {
                                batStatus = BatterySOCStatusEnum.CHARGING.ToString();
                            }
                        }
                        // The SOC status list is raised with IsJustRead while the new entry is
                        // assigned. The match compares upper-cased enum names, and no match
                        // assigns null.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatusModes.ForEach(x => x.IsJustRead = true);
                        // The new status is looked up in the BatteryTestDeviceModel mode list,
                        // the same list that IsJustRead is raised on.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatus = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatusModes.FirstOrDefault(x => x.ModeEnum.ToString().ToUpper() == batStatus.ToUpper());
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatusModes.ForEach(x => x.IsJustRead = false);

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and nothing set before the failure is
                // rolled back.
                Logger.Log(Logger.LogSeverity.Error, $"Error in Live Update Status - {ex.Message}");
            }
        }
    }


}

/*
 * Reads a device's battery-test and PV-simulation settings back from the instrument and stores
 * them in the shared SelectedDevice.Module models. Each value comes from ReadValue with a
 * CommandNames key. Before many assignments the target's IsJustRead flag is raised, and in several
 * places it is lowered afterwards, so new fields should follow the same bracketing.
 * BatteryTestModeReadSettings does a full battery pass, PvSimModeReadSettings either refreshes
 * standard curve data or resolves the curve type and source array, and
 * updateBatteryTestSteadyStateSettings re-reads only the charge or discharge subset. The first two
 * log any exception and skip the rest of their reads; the third lets exceptions reach its caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using DeviceCommunication.Logging;
using DeviceCommunication;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using Microsoft.Win32;

namespace DCRegen.ViewModel

{
    public partial class SteadyStateViewModel : ViewModelBase
    {

        /// <summary>
        /// Runs in a fixed order: protection limits, hard-limit ratings, profile load state, the
        /// profile parameters (only when a profile is loaded), then output state. For each
        /// protection, Min and Max are assigned before the current value, so the bounds are already
        /// in place when the value arrives.
        /// </summary>
        public void BatteryTestModeReadSettings()
        {
            // A failing read stops everything after it. Fields assigned before the failure keep
            // their new values and later ones keep their old values, so the model can end up
            // holding a mix of old and new values.
            try
            {

                SelectedDevice.Module.OVP.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMin);
                SelectedDevice.Module.OVP.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMax);
                // Unlike the Min/Max properties, the protection value itself goes through
                // BackgroundUpdateValue rather than a plain setter. The two OCP blocks below use
                // the same pattern.
                SelectedDevice.Module.OVP.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtection));

                SelectedDevice.Module.OCP_Positive.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMin);
                SelectedDevice.Module.OCP_Positive.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMax);
                SelectedDevice.Module.OCP_Positive.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPos));

                // The negative current protection has its own min/max pair, read separately from
                // the positive side rather than derived from it.
                SelectedDevice.Module.OCP_Negative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMin);
                SelectedDevice.Module.OCP_Negative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMax);
                SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNeg));

                // The Neg ratings come from the hard-limit Min commands, so CurrNeg and PowerNeg
                // hold the lower bounds the device reports, alongside the Max-based positive
                // ratings.
                SelectedDevice.Module.Rating.Volt = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
                SelectedDevice.Module.Rating.Curr = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
                SelectedDevice.Module.Rating.CurrNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
                SelectedDevice.Module.Rating.Power = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
                SelectedDevice.Module.Rating.PowerNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin);

                // Battery test profile state

                string batteryEnable = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigLoad);
                // Demo and real devices report the load state in different forms. A demo device
                // means loaded by "1", and a real device by the word "loaded" (compared after
                // lowering case). Any other reply, such as "0", "unloaded" or text with extra
                // spaces, leaves BatTestState false.
                if (SelectedDevice.IsDemoDevice)
                {
                    BatTestState = (batteryEnable.ToLowerInvariant() == "1".ToLowerInvariant()) ? true : false;
                }

                else
                {
                    BatTestState = batteryEnable.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                }
                // Copies the flag into the device model so both places agree on whether a profile
                // is loaded.
                SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded = BatTestState;

                // The parameter reads below happen only when a profile is loaded. Otherwise the
                // battery model keeps whatever values it held from an earlier read.
                if (BatTestState)
                {
                    // The Update flag is raised before the list box refresh is called, and this
                    // method does not reset it.
                    UpdateBatteryTestMode.Update = true;
                    UpdateBatteryTestModeListBox();
                    SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = true;

                    // Every capacity field gets a lower bound of 0 and an upper bound from
                    // BatteryCapacityLimit. The limit is read again for each of the three capacity
                    // fields.
                    SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryInitialCapacity);
                    SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.MinValue = 0;
                    SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);

                    // Stop Charge
                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeStopCap);
                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.MinValue = 0;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);

                    // Stop Discharge
                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischargeStopCap);
                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.MinValue = 0;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);

                    // Stop Time

                    double stopTimeMaxval = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryStopTime);
                    // The device reports the stop time as seconds. For example, 3725 s becomes a
                    // TimeSpan that the lines below split into 1 h 2 min 5 s.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed = TimeSpan.FromSeconds(stopTimeMaxval);

                    // The flag is raised again before each of the Hours, Minutes and Seconds
                    // writes and is cleared only after the last one, so each of the three writes
                    // sees it raised.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    // Whole hours are counted across days, so a stop time of 90000 s shows as
                    // 25 h 0 min 0 s.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.TotalHours;

                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    // Minutes and Seconds take the components (0 to 59), while Hours takes the
                    // truncated TotalHours, so the three together reproduce the full duration.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Minutes;

                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Seconds;

                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = false;


                    // Charge Type
                    BatteryTestChargeTypeEnum chargeType = BatteryTestChargeTypeEnum.CC;
                    // Starts from CC and changes only on a recognised reply. Any unrecognised text
                    // therefore leaves the charge type at CC.
                    string chargeTypeString = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestChargeType);
                    string matchingChargeTypeValue = "";
                    // A demo device may answer "CCCV" in any case, which is rewritten to "CC/CV";
                    // any other demo reply is passed through unchanged. A real device reply is cut
                    // at the first "-" instead.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        if (chargeTypeString.ToUpper() == "CCCV")
                        {
                            matchingChargeTypeValue = "CC/CV";
                        }
                        else
                        {
                            matchingChargeTypeValue = chargeTypeString;
                        }
                    }

                    else
                    {
                        // Keeps only the text before the first "-", trimmed. For example, "CC/CV -
                        // something" gives "CC/CV", and a reply with no dash is kept whole.
                        matchingChargeTypeValue = chargeTypeString.Split("-")[0].Trim();
                    }

                    // Accepts either a numeric or a named form: "0" or "CC" gives CC, and "1" or
                    // "CC/CV" gives CCCV, with the named forms matched case-insensitively after
                    // trimming.
                    if (matchingChargeTypeValue == "0" || matchingChargeTypeValue.ToUpper().Trim() == "CC")
                    {
                        chargeType = BatteryTestChargeTypeEnum.CC;
                    }
                    else if (matchingChargeTypeValue == "1" || matchingChargeTypeValue.ToUpper().Trim() == "CC/CV")
                    {
                        chargeType = BatteryTestChargeTypeEnum.CCCV;
                    }

                    // IsJustRead is raised on all modes before BatteryChargeType is chosen and
                    // lowered after. FirstOrDefault yields null if no mode has the parsed enum.
                    SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.ForEach(x => x.IsJustRead = true);
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType = SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.FirstOrDefault(x => x.ModeEnum == chargeType);
                    SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.ForEach(x => x.IsJustRead = false);

                    // Here the charge voltage value is assigned before its Min/Max, whereas the
                    // stop-voltage and discharge fields below get their bounds first. Any effect
                    // of bounds on a value set earlier is decided inside the model.
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead = true;

                    // Charge Voltage
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeVolt);
                    // Charge Current
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurr);
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);
                    // Charge current runs from 0 to BatteryChargeCurrLimit, and the termination
                    // current below shares the same upper limit.
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.MinValue = 0;
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);

                    // Stop Charge current
                    SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryTermCurr);
                    SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.MinValue = 0;
                    SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);
                    // Every voltage field shares BatteryVoltMin and BatteryVoltMax, but the pair
                    // is re-read from the device for each field rather than read once and reused.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                    // Stop charge Voltage
                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeStopVolt);
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                    // Discharge Voltage
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarVolt);
                    // The discharge current range mirrors the charge side: the limit read from the
                    // device goes into MinValue and MaxValue is fixed at 0. Charge current, by
                    // contrast, runs from 0 up to its limit.
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.MaxValue = 0;

                    // Discharge Current
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurr);
                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                    // Stop Discharge Voltage
                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDisChargeStopVolt);
                }

                // Battery Test  Output state
                string batState = ReadValue.ReadString(SelectedDevice, CommandNames.OutputState);

                UpdateValue(batState, CommandNames.OutputState);

            }

            catch (Exception ex)
            {

                // Only the message is logged, at Trace severity. The caller is not told that the
                // read failed.
                Logger.Log(Logger.LogSeverity.Trace, ex.Message);

            }

        }

        /// <summary>
        /// Reads the ratings, then takes one of two paths depending on IsStandardMode. Both paths
        /// do part of their work on the UI thread through Dispatcher.Invoke, which waits until the
        /// delegate finishes.
        /// </summary>
        public void PvSimModeReadSettings()
        {
            try
            {

                //Hard Limit for Power, Current and voltage

                SelectedDevice.Module.Rating.Volt = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
                SelectedDevice.Module.Rating.Curr = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
                SelectedDevice.Module.Rating.CurrNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
                SelectedDevice.Module.Rating.Power = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
                SelectedDevice.Module.Rating.PowerNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin);


                // Standard mode does not read the curve type from the device. It refreshes data
                // for the curve type already held in the model, and only SNL and EN50530 lead to
                // further reads.
                if (IsStandardMode)
                {

                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.SNL)

                    {
                        // The catalogue read and the AvailableCurveList update run on the UI
                        // thread. The curve-selection read that follows runs back on the calling
                        // thread, after the delegate completes.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            string readString = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue);
                            // A reply containing "No SNL Curves Found", matched case-insensitively
                            // as a substring, empties the list, with both selected-curve flags
                            // raised around the Clear.
                            if (readString.ToLowerInvariant().Contains("No SNL Curves Found".ToLowerInvariant()))
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                            }
                            else
                            {
                                // Otherwise the reply is a comma-separated list. For example,
                                // "CurveA, CurveB," splits into "CurveA", " CurveB" and "". The
                                // empty item is skipped and the others are trimmed, giving
                                // "CurveA" and "CurveB".
                                string[] stringarray = readString.Split(new char[] { ',' });
                                if (stringarray.Length > 0)
                                {
                                    // Both selected-curve flags stay raised while the list is
                                    // cleared and refilled, and are lowered only after the last
                                    // item is added.
                                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                    SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();


                                    foreach (string item in stringarray)
                                    {
                                        if (!string.IsNullOrEmpty(item))
                                            SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Add(item.Trim());
                                    }

                                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                }
                            }

                        });

                        // If the reply contains "SNL Curve Not Selected" (case-insensitive), no
                        // source curve is marked as selected; any other reply counts as a
                        // selection.
                        if (ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveSelection).ToLowerInvariant().Contains("SNL Curve Not Selected".ToLowerInvariant()))
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = false;
                        }

                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;
                        }

                        // ReadSNLData runs only after the curve list and the SourceCurveSelected
                        // flag have been updated.
                        ReadSNLData();

                    }

                    else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.EN50530)
                    {
                        // For EN50530 curves, the standard coefficients are fetched before the
                        // curve data.
                        getStandardCoefficients();
                        getEn50530Data();

                    }
                }

                else
                {

                    //Pv SIm  Curve Selection
                    string selectedCurveTYpe = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);
                    // The curve type is resolved as the first entry whose Name contains the device
                    // reply, case-insensitively. If nothing matches, the property becomes null,
                    // and the ModeEnum check below then throws into the catch.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = true);
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedCurveTYpe.ToLowerInvariant()));

                    // Any curve type other than SNL is switched to SNL on the device. A demo
                    // device is sent the enum name, a real device the argument "0", and the type
                    // is then re-read and re-resolved, so the model reflects the device's answer
                    // after the write.
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum != PvSimCurveTypeEnum.SNL)
                    {
                        if (SelectedDevice.IsDemoDevice == true)
                        {
                            // The command text is the SCPI set command built for this chassis,
                            // followed by a space and the argument.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + $" {PvSimCurveTypeEnum.SNL.ToString()}");
                        }

                        else
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + $" 0");
                        }
                        selectedCurveTYpe = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = true);
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedCurveTYpe.ToLowerInvariant()));
                    }

                    // The array directory is read before AvailableArrayList is checked, so an
                    // array is only chosen from the freshly read list.
                    getArrayDirectoryData();

                    if (SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Count() > 0)
                    {
                        // The name is fetched from the device only while it is empty. Once set, it
                        // is kept on the model and reused by later calls instead of being read
                        // again.
                        if (string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName))
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName = getSelectedArrayName();
                        }

                        // On a demo device the first array whose name contains the remembered name
                        // is chosen, and ArraySelected is set true even when no array matches.
                        if (SelectedDevice.IsDemoDevice == true)
                        {
                            var selectArray = SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName;
                            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(selectArray.ToLowerInvariant()));
                            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = false;
                            SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;

                        }
                        else
                        {
                            // On a real device, an array matching the remembered name is marked
                            // selected and available. Without a match or a remembered name, the
                            // outcome depends on output state: with the output on, nothing is
                            // marked selected or available; with it off, the first listed array is
                            // chosen instead.
                            if (SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName != null)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName.ToLowerInvariant()));
                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = false;
                                if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name))
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                    SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                                }

                                //Handling Outputoff case
                                else
                                {
                                    if (SelectedDevice.Module.OutputState.Value)
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                                        SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = false;
                                    }
                                    else
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                                        SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                                    }
                                }
                            }

                            else
                            {
                                if (SelectedDevice.Module.OutputState.Value)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                                    SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = false;
                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                    SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;

                                }
                            }

                        }
                        // With the output off, the chosen array's data is loaded from file. With
                        // it on, the running array data and the user-defined curve points are
                        // loaded instead. In the output-on, no-match case, the name passed here
                        // may be null.
                        if (!SelectedDevice.Module.OutputState.Value)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                GetDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);

                            });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                GetRunningArrayDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);
                                getUserdefinedCurveDataPoints();
                            });
                        }
                    }

                    else
                    {
                        // With no arrays listed, ArraySelected is cleared while
                        // IsSelectedArrayAvailable is set true.
                        SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                        SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                    }
                }
            }

            catch (Exception ex)
            {

                // As with the battery read, only the message is logged, at Trace severity.
                Logger.Log(Logger.LogSeverity.Trace, ex.Message);

            }

        }

        /// <summary>
        /// Re-reads only the settings for the current BatteryMode: the charge set or the discharge
        /// set. Any other mode reads nothing. There is no try/catch here, so a failed read
        /// propagates to the caller.
        /// </summary>
        public void updateBatteryTestSteadyStateSettings()
        {

            if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Charge)
            {

                SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead = true;

                // Charge Voltage
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeVolt);
                // Charge Current
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead = true;

                SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurr);
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.MinValue = 0;
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);

                // Stop Charge current
                var termCurrentState = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryTermCurrState);
                // TermCurrEnable is true only when the state reads exactly 1; any other number,
                // such as 0 or 2, gives false. The full read in BatteryTestModeReadSettings does
                // not set this flag.
                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrEnable = termCurrentState == 1 ? true : false;
                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead = true;

                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryTermCurr);
                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.MinValue = 0;
                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);
                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                // Stop charge Voltage
                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead = true;

                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeStopVolt);

            }

            else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Discharge)
            {
                // Unlike the charge branch, the discharge fields get their Min/Max bounds before
                // their values are assigned.
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                // Discharge Voltage
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead = true;

                SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarVolt);
                // Same mirrored range as in the full read: the discharge limit becomes the minimum
                // and 0 the maximum.
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.MaxValue = 0;

                // Discharge Current
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead = true;

                SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurr);
                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                // Stop Discharge Voltage
                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead = true;

                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDisChargeStopVolt);
            }


        }

    }
}

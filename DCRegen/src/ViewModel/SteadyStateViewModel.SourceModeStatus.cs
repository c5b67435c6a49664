/*
 * Refreshes the steady-state settings of the selected device by reading them back from the
 * instrument and pushing each reply into the matching module property. A single method runs the
 * whole refresh. It only proceeds when steady state is active or several devices are selected, and
 * then no more often than the stopwatch or the device interval allows. Operating mode and
 * regulation mode together pick which commands are sent. Protection values are read first, then
 * setpoints and limits, then the analog-programming modes. Any exception along the way is logged
 * and ends the pass, so values already pushed stay as they are.
 */
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using SimpleTCP;
using System;
using Telerik.Windows.Controls;
using System.Linq;
using System.Windows;
using Telerik.Windows;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Meant to be called again and again. Every device read passes CancelLiveUpdateToken, and
        /// the shared updateStatusStopWatch limits how often a full read-back pass can run.
        /// </summary>
        private void SourceModeUpdateStatus()
        {
            // One try block wraps the whole pass, so a failed read, a bad parse or a null mode
            // ends the refresh at that point rather than escaping to the caller.
            try
            {
                // A demo device has nothing to report, so its reported regulation mode and
                // output-sense status are copied from the values chosen locally. The live-read
                // path below still runs after this.
                if (SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.Module.DeviceRegMode = SelectedDevice.Module.RegMode;
                    SelectedDevice.Module.OutputSenseStatus = SelectedDevice.Module.OutputSense.Name;
                }
                // Count() walks the selection each call. When more than one device is selected,
                // the refresh runs even if steady state is not active on this module.
                var selectedDeviceCount = ApplicationContext.Instance.MainViewViewModel.SelectedDeviceList.Count();
                if (SelectedDevice.Module.IsSteadyStateActive || selectedDeviceCount > 1)
                {
                    // With a null stopwatch the lifted comparison is false, so only the device
                    // interval can open the gate. Example: 3.2 s elapsed with an interval of 2
                    // gives no refresh, while 5.0 s elapsed or an interval of 5 gives one.
                    if (updateStatusStopWatch?.Elapsed.TotalSeconds >= 5 || SelectedDevice.StatusUpdateTimeInterval >= 5)
                    {
                        // The protection delay and the regulation mode are read before anything
                        // else, because the later branches switch on RegMode, which may change
                        // here.
                        SelectedDevice.Module.RegDelay.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.OutputProtectionDelay, CancelLiveUpdateToken));
                        string RegModeResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.OutputProtectionMode, CancelLiveUpdateToken);
                        // Case-insensitive check, so a reply of "cv" against a local name "CV"
                        // counts as a match and leaves RegMode alone. A null reply skips the
                        // update entirely.
                        if (RegModeResponse != null && SelectedDevice.Module.RegMode.Name.ToUpper() != RegModeResponse.ToUpper())
                        {
                            // Every mode is flagged IsJustRead while RegMode is assigned, so
                            // anything that reacts to that assignment sees the flag set on all
                            // entries. The flags are cleared again right after.
                            SelectedDevice.Module.RegModes.ForEach(x => x.IsJustRead = true);
                            // If no name matches the reply, FirstOrDefault yields null. The
                            // IsApplicable access below then throws, and the catch block logs it.
                            SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant() == RegModeResponse.ToLowerInvariant());
                            SelectedDevice.Module.RegModes.ForEach(x => x.IsJustRead = false);
                        }
                        // When the mode now in effect is not applicable, the regulation settings
                        // are rebuilt from the programming type's mode before the mode-dependent
                        // reads go ahead.
                        if (!SelectedDevice.Module.RegMode.IsApplicable)
                        {
                            UpdateRegulationSettings(SelectedDevice.Module.ProgrammingType.ModeEnum);
                        }
                        UpdateIsJustRead();
                        // Series split-phase modules report two comma-separated protection values,
                        // one per phase. Other modules report a single number.
                        if (!SelectedDevice.Module.IsSeriesSplitPhaseMode)
                        {
                            SelectedDevice.Module.OVP.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageProtection, CancelLiveUpdateToken));
                        }
                        else
                        {
                            // A null response makes Split throw, and the exception lands in the
                            // catch block.
                            var ovpResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.VoltageProtection, CancelLiveUpdateToken);
                            string[] OVP = ovpResponse.Split(",");
                            if (OVP.Length > 1)
                            {
                                SelectedDevice.Module.OVP1.BackgroundUpdateValue(Convert.ToDouble(OVP[0]));
                                SelectedDevice.Module.OVP2.BackgroundUpdateValue(Convert.ToDouble(OVP[1]));
                            }
                        }

                        // Source and power-supply modules share this branch, electronic loads take
                        // the one below, and any other operating mode gets only the
                        // analog-programming reads further down.
                        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.POWER_SUPPLY || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                        {
                            SelectedDevice.Module.OCP_Positive.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentProtectionPos, CancelLiveUpdateToken));
                            // Constant-voltage modes read the voltage setpoint and positive
                            // current limit. Constant-current modes read the current setpoint plus
                            // the current and voltage windows. Other modes read here only for a
                            // power supply in CPCC.
                            switch (SelectedDevice.Module.RegMode.ModeEnum)
                            {
                                case RegulationModeEnum.CV:
                                case RegulationModeEnum.CVCC:
                                case RegulationModeEnum.CVSerResistance:
                                case RegulationModeEnum.CVCP:
                                    SelectedDevice.Module.VoltSoftLimit.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageSoftLimit, CancelLiveUpdateToken));
                                    // The voltage ceiling is taken from the soft limit just read,
                                    // so it is already in place when the voltage setpoint is
                                    // pushed on the next lines.
                                    SelectedDevice.Module.Volt.MaxValue = SelectedDevice.Module.VoltSoftLimit.Value;
                                    if (!SelectedDevice.Module.IsSeriesSplitPhaseMode)
                                    {
                                        SelectedDevice.Module.Volt.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Voltage, CancelLiveUpdateToken));
                                    }
                                    else
                                    {
                                        var voltageResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.Voltage, CancelLiveUpdateToken);
                                        // Same two-value layout as the split-phase protection
                                        // reply: with "120,118" Volt1 gets 120 and Volt2 gets 118,
                                        // and a single value leaves both unchanged.
                                        string[] Volts = voltageResponse.Split(",");
                                        if (Volts.Length > 1)
                                        {
                                            SelectedDevice.Module.Volt1.BackgroundUpdateValue(Convert.ToDouble(Volts[0]));
                                            SelectedDevice.Module.Volt2.BackgroundUpdateValue(Convert.ToDouble(Volts[1]));
                                        }
                                    }
                                    SelectedDevice.Module.CurrPositiveLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentPositiveLimit, CancelLiveUpdateToken));
                                    // The negative current limit is read in this branch only for a
                                    // power supply, not for a plain source.
                                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.POWER_SUPPLY)
                                        SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentNegativeLimit, CancelLiveUpdateToken));
                                    break;
                                case RegulationModeEnum.CC:
                                case RegulationModeEnum.CCCV:
                                case RegulationModeEnum.CCCP:
                                    // For a source the low current soft limit is first pushed as
                                    // 0. The device read two lines down then overwrites it.
                                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                                    {
                                        SelectedDevice.Module.CurrSoftLimitLow.BackgroundUpdateValue(0);
                                    }
                                    SelectedDevice.Module.CurrSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentSoftLimitHigh, CancelLiveUpdateToken));
                                    SelectedDevice.Module.CurrSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentSoftLimitLow, CancelLiveUpdateToken));
                                    SelectedDevice.Module.Curr.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Current, CancelLiveUpdateToken));
                                    SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                    SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                                    break;
                                // Only the power-supply CPCC case reads anything here. CP, CPCV
                                // and the resistance modes fall through with no reads, and the
                                // source CP modes are handled by the second switch below.
                                default:
                                    if ((SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.POWER_SUPPLY) && (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCC))
                                    {
                                        SelectedDevice.Module.CurrSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentSoftLimitHigh, CancelLiveUpdateToken));
                                        SelectedDevice.Module.CurrSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentSoftLimitLow, CancelLiveUpdateToken));
                                        SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                        SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                                        SelectedDevice.Module.PowerSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerSoftLimitHigh, CancelLiveUpdateToken));
                                        SelectedDevice.Module.PowerSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerSoftLimitLow, CancelLiveUpdateToken));
                                        // The power bounds are set from the freshly read soft
                                        // limits before the power setpoint is pushed, the same
                                        // order used for voltage above.
                                        SelectedDevice.Module.Power.MinValue = SelectedDevice.Module.PowerSoftLimitLow.Value;
                                        SelectedDevice.Module.Power.MaxValue = SelectedDevice.Module.PowerSoftLimitHigh.Value;
                                        SelectedDevice.Module.Power.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Power, CancelLiveUpdateToken));
                                        SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentNegativeLimit, CancelLiveUpdateToken));
                                        SelectedDevice.Module.CurrPositiveLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentPositiveLimit, CancelLiveUpdateToken));
                                    }
                                    break;
                            }

                            // CVSerResistance has already read its voltage setpoint in the CV
                            // group above. It adds the voltage window and the series resistance
                            // here.
                            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance)
                            {
                                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                                SelectedDevice.Module.SeriesResistance.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.SeriesResistance, CancelLiveUpdateToken));
                            }
                            // Only a source in a constant-power mode reads the power soft limits
                            // and setpoint. Every other source mode, and every power supply, reads
                            // just the positive power limit.
                            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                            {
                                switch (SelectedDevice.Module.RegMode.ModeEnum)
                                {
                                    case RegulationModeEnum.CP:
                                    case RegulationModeEnum.CPCC:
                                    case RegulationModeEnum.CPCV:
                                        SelectedDevice.Module.PowerSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerSoftLimitHigh, CancelLiveUpdateToken));
                                        SelectedDevice.Module.PowerSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerSoftLimitLow, CancelLiveUpdateToken));
                                        SelectedDevice.Module.Power.MinValue = SelectedDevice.Module.PowerSoftLimitLow.Value;
                                        SelectedDevice.Module.Power.MaxValue = SelectedDevice.Module.PowerSoftLimitHigh.Value;
                                        SelectedDevice.Module.Power.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Power, CancelLiveUpdateToken));
                                        SelectedDevice.Module.CurrPositiveLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentPositiveLimit, CancelLiveUpdateToken));
                                        SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                        SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                                        break;
                                    default:
                                        SelectedDevice.Module.PowerPositiveLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerPositiveLimit, CancelLiveUpdateToken));
                                        break;
                                }
                            }
                            else
                            {
                                // A power supply always reaches this read, even in CPCC after the
                                // soft-limit reads above.
                                SelectedDevice.Module.PowerPositiveLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerPositiveLimit, CancelLiveUpdateToken));
                            }

                            // The negative-side power limit and negative overcurrent protection
                            // are read only for a power supply, after all the positive-side
                            // values.
                            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.POWER_SUPPLY)
                            {
                                SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerNegativeLimit, CancelLiveUpdateToken));
                                SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentProtectionNeg, CancelLiveUpdateToken));
                            }
                        }
                        else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                        {
                            // An electronic load reads only the negative overcurrent protection
                            // and not the positive one. The regulation checks that follow test
                            // disjoint mode sets, so at most one of them runs.
                            SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentProtectionNeg, CancelLiveUpdateToken));
                            // CVSerResistance is not in this list, so a load in that mode gets no
                            // setpoint or limit reads.
                            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCP)
                            {
                                SelectedDevice.Module.VoltSoftLimit.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageSoftLimit, CancelLiveUpdateToken));
                                SelectedDevice.Module.Volt.MaxValue = SelectedDevice.Module.VoltSoftLimit.Value;
                                if (!SelectedDevice.Module.IsSeriesSplitPhaseMode)
                                {
                                    SelectedDevice.Module.Volt.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Voltage, CancelLiveUpdateToken));
                                }
                                else
                                {
                                    var voltageResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.Voltage, CancelLiveUpdateToken);
                                    // Same two-value split-phase parsing as the source path: both
                                    // phases are updated only when the reply has a comma.
                                    string[] Volts = voltageResponse.Split(",");
                                    if (Volts.Length > 1)
                                    {
                                        SelectedDevice.Module.Volt1.BackgroundUpdateValue(Convert.ToDouble(Volts[0]));
                                        SelectedDevice.Module.Volt2.BackgroundUpdateValue(Convert.ToDouble(Volts[1]));
                                    }
                                }
                                SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentNegativeLimit, CancelLiveUpdateToken));
                                SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerNegativeLimit, CancelLiveUpdateToken));
                            }
                            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCP)
                            {
                                SelectedDevice.Module.Curr.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Current, CancelLiveUpdateToken));
                                SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerNegativeLimit, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                                // This check repeats the enclosing branch's condition, so the high
                                // current soft limit is always pushed as 0 for a load in a
                                // constant-current mode. Only the low soft limit is read from the
                                // device.
                                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                                {
                                    SelectedDevice.Module.CurrSoftLimitHigh.BackgroundUpdateValue(0);
                                }
                                SelectedDevice.Module.CurrSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentSoftLimitLow, CancelLiveUpdateToken));
                            }
                            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CP || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCV)
                            {
                                SelectedDevice.Module.PowerSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerSoftLimitLow, CancelLiveUpdateToken));
                                // Only the lower power bound is refreshed for a load, and the
                                // existing MaxValue is left as it was.
                                SelectedDevice.Module.Power.MinValue = SelectedDevice.Module.PowerSoftLimitLow.Value;
                                SelectedDevice.Module.Power.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Power, CancelLiveUpdateToken));
                                SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentNegativeLimit, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                            }
                            // Resistance modes read the negative current limit, the voltage window
                            // and the sink resistance.
                            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CR || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCV)
                            {
                                SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentNegativeLimit, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHighLim, CancelLiveUpdateToken));
                                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageLowLim, CancelLiveUpdateToken));
                                SelectedDevice.Module.SinkResistance.BackgroundUpdateValue(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.SinkResistance, CancelLiveUpdateToken));
                            }
                        }


                        // The analog-programming reads run for any operating mode whenever the
                        // option says they apply. Each raw reply goes through UpdateValue keyed by
                        // its command name, with no parsing here.
                        if (SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable)
                        {
                            // The external voltage and current reference modes and the protection
                            // programming mode are read one after another. Each is handed to
                            // UpdateValue before the next read is sent.
                            var EXTVoltRef = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.ExtVoltageRefMode, CancelLiveUpdateToken);
                            UpdateValue(EXTVoltRef, CommandNames.ExtVoltageRefMode);
                            var EXTCurrRef = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.ExtCurrRefMode, CancelLiveUpdateToken);
                            UpdateValue(EXTCurrRef, CommandNames.ExtCurrRefMode);
                            var VoltProtProgMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.VoltProtProgMode, CancelLiveUpdateToken);
                            UpdateValue(VoltProtProgMode, CommandNames.VoltProtProgMode);
                        }
                        // The stopwatch is restarted only after a complete pass, so the next
                        // refresh waits another five seconds unless the device interval is 5 or
                        // more. If a pass fails, the restart is skipped and the next call can
                        // retry at once.
                        updateStatusStopWatch.Restart();
                    }

                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the exception is swallowed. Properties
                // updated before the failure keep their new values and the rest keep their old
                // ones.
                Logger.Log(Logger.LogSeverity.Error, "Error in Live Update Status - " + ex.Message);
            }
        }

    }
}

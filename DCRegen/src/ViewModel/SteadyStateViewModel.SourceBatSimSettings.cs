/*
 * Reads the device's present settings back into the selected module's models so the UI can show
 * them. Everything goes through ReadValue against SelectedDevice and lands on
 * SelectedDevice.Module. SourceModeReadSettings first reads the values common to all modes:
 * overvoltage protection, programming type and output state. It then reads only the setpoints and
 * limits that belong to the current operating mode and regulation mode, and finishes with the
 * protection delay. BatterySimModeReadSettings reads the ratings, then, when a profile name is
 * set, each battery simulator parameter with its limits and any profile data the model still
 * needs.
 */
using System;
using System.Globalization;
using System.Linq;
using DCRegen.Models;
using DeviceCommunication.Logging;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel;
#nullable disable
public partial class SteadyStateViewModel : ViewModelBase
{
    #region STEADY STATE

    /// <summary>
    /// This method reads back the present settings of the source mode from the device on startup for all modes and updates the UI accordingly.
    /// </summary>
    public void SourceModeReadSettings()
    {
        // Series split-phase mode reports two values in one comma-separated reply. Every other
        // mode reports a single number. The same split appears below for the voltage setpoint.
        if (!SelectedDevice.Module.IsSeriesSplitPhaseMode)
        {
            // Nothing in this method catches exceptions, so a failed read or parse stops it here
            // or at any later read. The exception reaches the caller, and values read before the
            // failure stay applied.
            SelectedDevice.Module.OVP.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtection));
        }
        else
        {
            // Example: a reply of "12.5,13" splits into "12.5" and "13", giving OVP1 = 12.5 and
            // OVP2 = 13. Parsing uses InvariantCulture, so the dot is the decimal separator
            // whatever the system locale. Any parts after the second are ignored.
            var voltageParts = ReadValue.ReadString(SelectedDevice, CommandNames.VoltageProtection).Split(",");
            // A reply with no comma yields one part, and then neither OVP1 nor OVP2 is changed.
            if (voltageParts.Length > 1)
            {
                SelectedDevice.Module.OVP1.BackgroundUpdateValue(Convert.ToDouble(voltageParts[0], CultureInfo.InvariantCulture));
                SelectedDevice.Module.OVP2.BackgroundUpdateValue(Convert.ToDouble(voltageParts[1], CultureInfo.InvariantCulture));
            }
        }

        // The programming type is read before any mode-specific values, because
        // UpdateRegulationSettings below is called with the type chosen from this reply.
        var progtypeResponse = ReadValue.ReadString(SelectedDevice, CommandNames.OutputProgType);

        // Every entry reports IsJustRead true while ProgrammingType is assigned, and all entries
        // are reset to false right after. The true state covers only this one assignment.
        SelectedDevice.Module.ProgrammingTypes.ForEach(x => x.IsJustRead = true);
        // Matching ignores case and only needs the entry's name to contain the reply, and the
        // first entry in list order wins. Example: a reply of "Xy" matches a name "PXYQ", because
        // "pxyq" contains "xy". If nothing matches, FirstOrDefault returns null.
        SelectedDevice.Module.ProgrammingType = SelectedDevice.Module.ProgrammingTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(progtypeResponse.ToLowerInvariant()));
        SelectedDevice.Module.ProgrammingTypes.ForEach(x => x.IsJustRead = false);
        // Called with the chosen type's ModeEnum after the type is assigned. It runs before the
        // output state and the mode-specific values below are read.
        UpdateRegulationSettings(SelectedDevice.Module.ProgrammingType.ModeEnum);

        var responseState = ReadValue.ReadString(SelectedDevice, CommandNames.OutputState);
        // The raw state reply is handed to UpdateValue together with its command name rather than
        // parsed here.
        UpdateValue(responseState, CommandNames.OutputState);

        // BIDIR and SOURCE share this branch. BIDIR additionally reads the negative limits,
        // negative OCP and negative power below.
        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
        {
            // Positive overcurrent protection is read for both SOURCE and BIDIR, whatever the
            // regulation mode.
            SelectedDevice.Module.OCP_Positive.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPos));
            // Only the CV group and the CC group have cases here. The CP modes fall through
            // without a read and are handled for SOURCE further down.
            switch (SelectedDevice.Module.RegMode.ModeEnum)
            {
                case RegulationModeEnum.CV:
                case RegulationModeEnum.CVCC:
                case RegulationModeEnum.CVSerResistance:
                case RegulationModeEnum.CVCP:
                    SelectedDevice.Module.VoltSoftLimit.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageSoftLimit));
                    // Volt.MaxValue is taken from VoltSoftLimit.Value after the soft limit's
                    // update and before the voltage setpoint is read. This order puts the cap on
                    // the setpoint before its new value is applied.
                    SelectedDevice.Module.Volt.MaxValue = SelectedDevice.Module.VoltSoftLimit.Value;
                    if (!SelectedDevice.Module.IsSeriesSplitPhaseMode)
                    {
                        SelectedDevice.Module.Volt.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Voltage));
                    }
                    else
                    {
                        // This split works like the overvoltage one above. A reply of "10,20" sets
                        // Volt1 = 10 and Volt2 = 20, and a reply without a comma leaves both
                        // unchanged.
                        var voltageParts = ReadValue.ReadString(SelectedDevice, CommandNames.Voltage).Split(",");
                        if (voltageParts.Length > 1)
                        {
                            SelectedDevice.Module.Volt1.BackgroundUpdateValue(Convert.ToDouble(voltageParts[0], CultureInfo.InvariantCulture));
                            SelectedDevice.Module.Volt2.BackgroundUpdateValue(Convert.ToDouble(voltageParts[1], CultureInfo.InvariantCulture));
                        }
                    }
                    // In the CV group, current is bounded only by its limits. No current setpoint
                    // is read.
                    SelectedDevice.Module.CurrPositiveLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentPositiveLimit));
                    // The negative current limit exists only in BIDIR mode. SOURCE reads the
                    // positive side only.
                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                    {
                        SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimit));
                    }
                    break;

                // The CC group reads the current setpoint with its high and low soft limits, plus
                // the voltage window from the high and low limits.
                case RegulationModeEnum.CC:
                case RegulationModeEnum.CCCV:
                case RegulationModeEnum.CCCP:
                    SelectedDevice.Module.CurrSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentSoftLimitHigh));
                    SelectedDevice.Module.CurrSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentSoftLimitLow));
                    SelectedDevice.Module.Curr.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Current));
                    SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                    SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
                    break;
            }
            // CVSerResistance also matched the CV case above, so it gets the voltage setpoint and
            // current limits from there. This block adds the voltage window and the series
            // resistance.
            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance)
            {
                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
                SelectedDevice.Module.SeriesResistance.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistance));
            }
            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
            {
                // In SOURCE, the CP modes read the power setpoint, its soft limits, the positive
                // current limit and the voltage window. Every other regulation mode only reads the
                // positive power limit.
                switch (SelectedDevice.Module.RegMode.ModeEnum)
                {
                    case RegulationModeEnum.CP:
                    case RegulationModeEnum.CPCC:
                    case RegulationModeEnum.CPCV:
                        SelectedDevice.Module.PowerSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSoftLimitHigh));
                        SelectedDevice.Module.PowerSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSoftLimitLow));
                        SelectedDevice.Module.Power.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Power));
                        // CurrPositiveLim is read here for the CP modes. This is the only read of
                        // it for them, because the first switch has no CP case.
                        SelectedDevice.Module.CurrPositiveLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentPositiveLimit));
                        SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                        SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
                        break;

                    default:
                        // For SOURCE with a CV or CC mode this is the only power value read. For
                        // example, SOURCE with CC reads OCP, the CC values and then this limit.
                        SelectedDevice.Module.PowerPositiveLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerPositiveLimit));
                        break;
                }
            }
            else
            {
                // BIDIR always reads the positive power limit, whatever its regulation mode.
                SelectedDevice.Module.PowerPositiveLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerPositiveLimit));
            }
            // This runs after the power reads, so in BIDIR the negative protection and negative
            // power limit are read last.
            if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
            {
                // The negative OCP's MinValue and MaxValue are read from the device and set before
                // its value is updated. The value then arrives under the device's own bounds.
                SelectedDevice.Module.OCP_Negative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMin);
                SelectedDevice.Module.OCP_Negative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMax);
                SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNeg));
                SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerNegativeLimit));
            }
        }
        else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
        {
            // ELOAD reads only the negative overcurrent protection. The positive side is not read
            // in this branch.
            SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNeg));
            // The four ifs below test disjoint sets of regulation modes, so at most one of them
            // runs. CVSerResistance is in none of them, so an ELOAD in that mode reads only the
            // negative OCP here.
            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCP)
            {
                if (!SelectedDevice.Module.IsSeriesSplitPhaseMode)
                {
                    SelectedDevice.Module.Volt.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Voltage));
                }
                else
                {
                    // This is the same two-part split as above, giving Volt1 and Volt2 from a
                    // reply such as "10,20".
                    var voltageParts = ReadValue.ReadString(SelectedDevice, CommandNames.Voltage).Split(",");
                    if (voltageParts.Length > 1)
                    {
                        SelectedDevice.Module.Volt1.BackgroundUpdateValue(Convert.ToDouble(voltageParts[0], CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Volt2.BackgroundUpdateValue(Convert.ToDouble(voltageParts[1], CultureInfo.InvariantCulture));
                    }
                }
                // In ELOAD the CV group reads the negative current and power limits, where BIDIR
                // and SOURCE read positive ones.
                SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimit));
                SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerNegativeLimit));
            }
            // The ELOAD CC group reads the current setpoint without the soft limits that the
            // BIDIR/SOURCE CC case reads.
            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCP)
            {
                SelectedDevice.Module.Curr.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Current));
                SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerNegativeLimit));
                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
            }
            // The ELOAD CP group reads the same power values as SOURCE's CP case. Its current
            // limit is the negative one, and no power limit is read.
            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CP || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCV)
            {
                SelectedDevice.Module.PowerSoftLimitHigh.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSoftLimitHigh));
                SelectedDevice.Module.PowerSoftLimitLow.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSoftLimitLow));
                SelectedDevice.Module.Power.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Power));
                SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimit));
                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
            }
            // Only ELOAD reads a sink resistance. The CR modes are not handled in the
            // BIDIR/SOURCE branch.
            if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CR || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCV)
            {
                // The CR group reads the negative current limit and the voltage window before the
                // resistance value itself.
                SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimit));
                SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
                SelectedDevice.Module.SinkResistance.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistance));
            }
        }

        // The protection delay is read last for every operating mode, including one that matches
        // neither branch above.
        SelectedDevice.Module.RegDelay.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.OutputProtectionDelay));
    }

    #endregion STEADY STATE

    #region Battery Simulator

    /// <summary>
    /// This method reads back the ratings and the battery simulator settings with their limits from the device and updates the UI accordingly.
    /// </summary>
    public void BatterySimModeReadSettings()
    {
        // Every read below is covered by this try. A failure in any of them stops the remaining
        // reads, but values already assigned stay as they are.
        try
        {
            // The ratings are read before the profile check, so they are refreshed even when no
            // profile is selected.
            SelectedDevice.Module.Rating.Volt = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
            SelectedDevice.Module.Rating.Curr = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
            // The negative current and power ratings come from the hard-limit minimum commands,
            // and the positive ones from the maximum commands.
            SelectedDevice.Module.Rating.CurrNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
            SelectedDevice.Module.Rating.Power = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
            SelectedDevice.Module.Rating.PowerNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin);

            // A null or empty profile name skips every simulator parameter and all profile data.
            // Only the ratings above are updated then.
            if (!string.IsNullOrEmpty(SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name))
            {

                // Each parameter follows the same order: IsJustRead is set to true, then Value,
                // MaxValue and MinValue are assigned. So the value is applied before the new
                // bounds. Nothing in this method sets IsJustRead back to false.
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimFullVoltage);
                // The full and empty voltages share one pair of limit commands, BatSimVoltageMax
                // and BatSimVoltageMin. So both get the same bounds.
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
                // The series and parallel counts are read through ReadDouble like every other
                // parameter, so they are stored as doubles.
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallel);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallelMin);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeries);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesMax);
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHigh);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHighMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHighMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLow);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLowMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLowMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHigh);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHighMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHighMin);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead = true;
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLow);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLowMax);
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLowMin);
                // Which profile data is fetched depends on the selected battery model. Any other
                // model value fetches neither the measurement nor the table points.
                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryMeasurement)
                {
                    // Measurement data points are fetched whenever the model is
                    // BatteryMeasurement, whether or not BatterySimProfileLoaded is set.
                    getProfileMeasurementDataPoints();
                }
                else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable && !SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded)
                {
                    // Table data points are fetched only when no profile is marked as loaded, so a
                    // loaded table profile is not read again.
                    getProfileGraphDataPoints();
                }

                // Pack data follows the same loaded flag. With the flag false it is fetched for
                // every model, after any data points above.
                if (!SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded)
                {
                    getBatteryPackData();
                }

            }
        }
        catch (Exception ex)
        {
            // Any exception is logged with only its message at Info severity and is not rethrown.
            // The caller cannot tell that the read stopped early.
            Logger.Log(Logger.LogSeverity.Info, ex.Message);
        }
    }
    #endregion Battery Simulator
}

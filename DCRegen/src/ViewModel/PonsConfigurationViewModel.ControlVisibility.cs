/*
 * Decides which Pons parameters the configuration view shows, and loads the shared Pons settings
 * from the device. UpdateControlVisiblity first hides every setpoint and limit for the current
 * operating mode. It then reveals the subset that fits the regulation mode and sets IsCPMode and
 * IsCRMode. Next it picks the voltage, current or power slew commands and calls getSlewData.
 * ReadPonsCommonSetting repeats that slew choice from the existing IsCPMode flag, then reads
 * protection, sampling, sense, chassis, inhibit and option-gated settings inside an IsJustRead
 * bracket. UpdateRegulationModeListBox runs once per raised UpdateRegMode.Update flag: it re-reads
 * one value live, then recomputes visibility.
 */
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.Threading;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    internal partial class PonsConfigurationViewModel : ViewModelBase
    {

        #region Public_Members

        #region "UPDATE PONS Regulation panel"
        /// <summary>
        /// Rebuilds visibility from scratch on each call, so calling it twice with the same modes
        /// gives the same result. If the operating mode is not OFF, SOURCE or ELOAD, none of the
        /// three blocks runs and every IsVisible flag keeps its earlier value. Only
        /// SeriesResistance and the slew selection are still refreshed in that case.
        /// </summary>
        public void UpdateControlVisiblity()
        {
            // The regulation mode is read once and used by every branch below, including the
            // series-resistance check that runs after the operating-mode blocks.
            RegulationModeEnum regulation = SelectedDevice.Module.Pons.RegMode.ModeEnum;

            // Each operating-mode block first hides every parameter and clears both mode flags, so
            // a parameter shown for the previous mode cannot stay visible. A regulation mode that
            // matches none of the inner branches leaves this all-hidden state in place.
            if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.OFF)
            {
                SelectedDevice.Module.Pons.Volt.IsVisible = false;
                SelectedDevice.Module.Pons.VoltHighLim.IsVisible = false;
                SelectedDevice.Module.Pons.VoltLowLim.IsVisible = false;
                SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = false;
                SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = false;
                SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = false;
                SelectedDevice.Module.Pons.Curr.IsVisible = false;
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsVisible = false;
                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsVisible = false;
                SelectedDevice.Module.Pons.Power.IsVisible = false;
                SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsVisible = false;
                SelectedDevice.Module.Pons.PowerSoftLimitLow.IsVisible = false;
                SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = false;
                SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = false;
                SelectedDevice.Module.Pons.SinkResistance.IsVisible = false;
                SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsVisible = false;
                SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = false;
                // In OFF and SOURCE the positive current protection stays visible whatever the
                // regulation mode. The ELOAD block hides it instead.
                SelectedDevice.Module.Pons.CurrentProtectionPositive.IsVisible = true;
                // Both flags start false so that only the branch for the active regulation mode
                // can turn one on. The slew section below depends on IsCPMode.
                SelectedDevice.Module.Pons.IsCPMode = false;
                SelectedDevice.Module.Pons.IsCRMode = false;


                // In OFF the constant-voltage group shows limits for both current directions and
                // both power directions, plus the negative protection. SOURCE and ELOAD each show
                // only one side.
                if (regulation == RegulationModeEnum.CV || regulation == RegulationModeEnum.CVCC || regulation == RegulationModeEnum.CVCP)
                {
                    SelectedDevice.Module.Pons.Volt.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                }
                else if (regulation == RegulationModeEnum.CC || regulation == RegulationModeEnum.CCCV || regulation == RegulationModeEnum.CCCP)
                {
                    // The constant-current group shows the voltage window and both current soft
                    // limits around the current setpoint, instead of a voltage setpoint.
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.Curr.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrSoftLimitLow.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                }
                else if (regulation == RegulationModeEnum.CVSerResistance)
                {
                    // Series-resistance regulation in OFF shows the voltage setpoint together with
                    // the high and low voltage limits. Its VoltSoftLimit and SeriesResistance are
                    // turned on by the shared check after this block.
                    SelectedDevice.Module.Pons.Volt.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                }
                else if (regulation == RegulationModeEnum.CPCC)
                {
                    // In OFF only CPCC is handled from the power family. With CP or CPCV in this
                    // mode everything stays hidden except the positive current protection, and
                    // IsCPMode stays false.
                    SelectedDevice.Module.Pons.Power.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerSoftLimitLow.IsVisible = true;
                    // Setting IsCPMode here makes the slew section below switch to the power slew
                    // commands.
                    SelectedDevice.Module.Pons.IsCPMode = true;
                }
            }
            else if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
            {
                // Same reset as the OFF block. The positive current protection is again left
                // visible.
                SelectedDevice.Module.Pons.Volt.IsVisible = false;
                SelectedDevice.Module.Pons.VoltHighLim.IsVisible = false;
                SelectedDevice.Module.Pons.VoltLowLim.IsVisible = false;
                SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = false;
                SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = false;
                SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = false;
                SelectedDevice.Module.Pons.Curr.IsVisible = false;
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsVisible = false;
                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsVisible = false;
                SelectedDevice.Module.Pons.Power.IsVisible = false;
                SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsVisible = false;
                SelectedDevice.Module.Pons.PowerSoftLimitLow.IsVisible = false;
                SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = false;
                SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = false;
                SelectedDevice.Module.Pons.SinkResistance.IsVisible = false;
                SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsVisible = false;
                SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = false;
                SelectedDevice.Module.Pons.CurrentProtectionPositive.IsVisible = true;
                SelectedDevice.Module.Pons.IsCPMode = false;
                SelectedDevice.Module.Pons.IsCRMode = false;

                // SOURCE shows only the positive-side current and power limits for the
                // constant-voltage group. No negative limit or negative protection is shown.
                if (regulation == RegulationModeEnum.CV || regulation == RegulationModeEnum.CVCC || regulation == RegulationModeEnum.CVCP)
                {
                    SelectedDevice.Module.Pons.Volt.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = true;

                }
                else if (regulation == RegulationModeEnum.CC || regulation == RegulationModeEnum.CCCV || regulation == RegulationModeEnum.CCCP)
                {
                    // The source side uses the high current soft limit. ELOAD shows the low one
                    // instead.
                    SelectedDevice.Module.Pons.Curr.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = true;
                }
                else if (regulation == RegulationModeEnum.CP || regulation == RegulationModeEnum.CPCV || regulation == RegulationModeEnum.CPCC)
                {
                    // SOURCE accepts all three power regulation modes (CP, CPCV, CPCC), each of
                    // which sets IsCPMode.
                    SelectedDevice.Module.Pons.Power.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.IsCPMode = true;

                }
                else if (regulation == RegulationModeEnum.CVSerResistance)
                {
                    // Unlike the OFF case, series-resistance regulation in SOURCE shows only the
                    // low voltage limit, not the high one.
                    SelectedDevice.Module.Pons.Volt.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = true;
                }
            }
            else if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
            {
                // In ELOAD the reset also hides the positive current protection. Only branches
                // below that show the negative protection leave any protection visible.
                SelectedDevice.Module.Pons.Volt.IsVisible = false;
                SelectedDevice.Module.Pons.VoltHighLim.IsVisible = false;
                SelectedDevice.Module.Pons.VoltLowLim.IsVisible = false;
                SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = false;
                SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = false;
                SelectedDevice.Module.Pons.CurrPositiveLim.IsVisible = false;
                SelectedDevice.Module.Pons.Curr.IsVisible = false;
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsVisible = false;
                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsVisible = false;
                SelectedDevice.Module.Pons.Power.IsVisible = false;
                SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsVisible = false;
                SelectedDevice.Module.Pons.PowerSoftLimitLow.IsVisible = false;
                SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = false;
                SelectedDevice.Module.Pons.PowerPositiveLim.IsVisible = false;
                SelectedDevice.Module.Pons.SinkResistance.IsVisible = false;
                SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsVisible = false;
                SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = false;
                SelectedDevice.Module.Pons.CurrentProtectionPositive.IsVisible = false;
                SelectedDevice.Module.Pons.IsCPMode = false;
                SelectedDevice.Module.Pons.IsCRMode = false;

                // The load side mirrors SOURCE: the constant-voltage group shows only negative
                // current and power limits, plus the negative protection.
                if (regulation == RegulationModeEnum.CV || regulation == RegulationModeEnum.CVCC || regulation == RegulationModeEnum.CVCP)
                {
                    SelectedDevice.Module.Pons.Volt.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                }
                else if (regulation == RegulationModeEnum.CC || regulation == RegulationModeEnum.CCCV || regulation == RegulationModeEnum.CCCP)
                {
                    SelectedDevice.Module.Pons.Curr.IsVisible = true;
                    // Setting the high soft limit to false again changes nothing after the reset.
                    // Only the low current soft limit becomes visible for ELOAD constant-current.
                    SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsVisible = false;
                    SelectedDevice.Module.Pons.CurrSoftLimitLow.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.PowerNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                }
                else if (regulation == RegulationModeEnum.CP || regulation == RegulationModeEnum.CPCV || regulation == RegulationModeEnum.CPCC)
                {
                    SelectedDevice.Module.Pons.Power.IsVisible = true;
                    // The same low-side-only rule applies to the power soft limits in ELOAD.
                    SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsVisible = false;
                    SelectedDevice.Module.Pons.PowerSoftLimitLow.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                    SelectedDevice.Module.Pons.IsCPMode = true;
                }
                else if (regulation == RegulationModeEnum.CR || regulation == RegulationModeEnum.CRCV || regulation == RegulationModeEnum.CRCC)
                {
                    // The resistance regulation modes are handled only in ELOAD. This is the only
                    // place IsCRMode and the sink resistance fields become visible.
                    SelectedDevice.Module.Pons.VoltHighLim.IsVisible = true;
                    SelectedDevice.Module.Pons.VoltLowLim.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsVisible = true;
                    SelectedDevice.Module.Pons.SinkResistance.IsVisible = true;
                    SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsVisible = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsVisible = true;
                    SelectedDevice.Module.Pons.IsCRMode = true;
                }
            }
            // Runs after whichever operating-mode block ran, or none, so SeriesResistance follows
            // the regulation mode alone.
            if (regulation == RegulationModeEnum.CVSerResistance)
            {
                SelectedDevice.Module.Pons.SeriesResistance.IsVisible = true;
                // VoltSoftLimit is forced on here for series-resistance regulation in every
                // operating mode. This also covers OFF, whose branch above did not show it.
                SelectedDevice.Module.Pons.VoltSoftLimit.IsVisible = true;
            }
            else
            {
                SelectedDevice.Module.Pons.SeriesResistance.IsVisible = false;
            }
            #region "Slew"

            // The slew command set follows the programming type. If it is neither VOLTAGE nor
            // CURRENT and IsCPMode is false, all slew properties keep their previous values.
            if (SelectedDevice.Module.Pons.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
            {
                SlewModeCommand = CommandNames.PonsVoltSlewMode;
                Slewtypecommand = CommandNames.PonsVoltSlewType;
                SlewCommand = CommandNames.PonsVoltSlew;
                // Because && binds tighter than ||, this reads as (controller >= 5.073 and
                // firmware >= 4.104) or demo. Both conversions run before IsDemoDevice is checked.
                // Example: controller 5.1 with firmware 4.0 on a real device fails the second test
                // and selects the older VoltSlewRate commands.
                if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                {
                    SlewrateMax = CommandNames.PonsVoltSlewRateMax;
                    SlewrateMin = CommandNames.PonsVoltSlewRateMin;
                }
                else
                {
                    SlewrateMax = CommandNames.VoltSlewRateMax;
                    SlewrateMin = CommandNames.VoltSlewRateMin;
                }
                // The heading and units are kept in step with the chosen command set. This pair is
                // replaced again if the power override below applies.
                SlewHeading = "Voltage Slew Settings";
                SlewUnits = "(V/ms)";
            }
            else if (SelectedDevice.Module.Pons.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
            {
                SlewModeCommand = CommandNames.PonsCurrSlewMode;
                Slewtypecommand = CommandNames.PonsCurrSlewType;
                SlewCommand = CommandNames.PonsCurrSlew;
                if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                {
                    SlewrateMax = CommandNames.PonsCurrSlewRateMax;
                    SlewrateMin = CommandNames.PonsCurrSlewRateMin;
                }
                else
                {
                    SlewrateMax = CommandNames.CurrSlewRateMax;
                    SlewrateMin = CommandNames.CurrSlewRateMin;
                }
                SlewHeading = "Current Slew Settings";
                SlewUnits = "(A/ms)";
            }

            // Checked after the programming-type choice, so CP mode replaces the voltage or
            // current slew commands just picked. This depends on IsCPMode having been set by the
            // visibility logic above in the same call.
            if (SelectedDevice.Module.Pons.IsCPMode == true)
            {
                SlewModeCommand = CommandNames.PonsPowSlewMode;
                Slewtypecommand = CommandNames.PonsPowSlewType;
                SlewCommand = CommandNames.PonsPowSlew;
                if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                {
                    SlewrateMax = CommandNames.PonsPowSlewRateMax;
                    SlewrateMin = CommandNames.PonsPowSlewRateMin;
                }
                else
                {
                    SlewrateMax = CommandNames.PowSlewRateMax;
                    SlewrateMin = CommandNames.PowSlewRateMin;
                }
                SlewHeading = "Power Slew Settings";
                SlewUnits = "(kW/ms)";
            }

            // Called only after every slew command property has been assigned, so it sees the
            // final selection.
            getSlewData();
            #endregion
        }
        #endregion
        #endregion

        #region Public_Methods
        #region "Reading Pons Common setting"
        /// <summary>
        /// Reads the common settings from the device. The slew commands are read on a path chosen
        /// by the operating mode; the protection limits in every mode. IsJustRead brackets the
        /// whole read.
        /// </summary>
        private void ReadPonsCommonSetting()
        {
            // Paired with the call in the finally block, so the flag is cleared even if any read
            // below throws.
            IsJustRead(true);
            try
            {
                // The slew section runs only for the three known operating modes. Any other mode
                // skips straight to the protection reads.
                if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.OFF || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    // Defaults to the newer Pons voltage commands without any version check.
                    // SlewModeCommand is not set here, so if the programming type is neither
                    // VOLTAGE nor CURRENT it keeps its last value.
                    Slewtypecommand = CommandNames.PonsVoltSlewType;
                    SlewCommand = CommandNames.PonsVoltSlew;
                    SlewrateMax = CommandNames.PonsVoltSlewRateMax;
                    SlewrateMin = CommandNames.PonsVoltSlewRateMin;
                    if (SelectedDevice.Module.Pons.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
                    {
                        SlewModeCommand = CommandNames.PonsVoltSlewMode;
                        Slewtypecommand = CommandNames.PonsVoltSlewType;
                        SlewCommand = CommandNames.PonsVoltSlew;
                        // Same version gate as in UpdateControlVisiblity. A device below either
                        // version falls back to the older rate-limit commands.
                        if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                        {
                            SlewrateMax = CommandNames.PonsVoltSlewRateMax;
                            SlewrateMin = CommandNames.PonsVoltSlewRateMin;
                        }
                        else
                        {
                            SlewrateMax = CommandNames.VoltSlewRateMax;
                            SlewrateMin = CommandNames.VoltSlewRateMin;
                        }
                        SlewHeading = "Voltage Slew Settings";
                        SlewUnits = "(V/ms)";
                    }
                    else if (SelectedDevice.Module.Pons.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
                    {
                        SlewModeCommand = CommandNames.PonsCurrSlewMode;
                        Slewtypecommand = CommandNames.PonsCurrSlewType;
                        SlewCommand = CommandNames.PonsCurrSlew;
                        if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                        {
                            SlewrateMax = CommandNames.PonsCurrSlewRateMax;
                            SlewrateMin = CommandNames.PonsCurrSlewRateMin;
                        }
                        else
                        {
                            SlewrateMax = CommandNames.CurrSlewRateMax;
                            SlewrateMin = CommandNames.CurrSlewRateMin;
                        }
                        SlewHeading = "Current Slew Settings";
                        SlewUnits = "(A/ms)";
                    }

                    // IsCPMode is not recomputed here. It carries whatever the last
                    // UpdateControlVisiblity call set, so that method must have run for the
                    // current regulation mode first.
                    if (SelectedDevice.Module.Pons.IsCPMode == true)
                    {
                        SlewModeCommand = CommandNames.PonsPowSlewMode;
                        Slewtypecommand = CommandNames.PonsPowSlewType;
                        SlewCommand = CommandNames.PonsPowSlew;
                        if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                        {
                            SlewrateMax = CommandNames.PonsPowSlewRateMax;
                            SlewrateMin = CommandNames.PonsPowSlewRateMin;
                        }
                        else
                        {
                            SlewrateMax = CommandNames.PowSlewRateMax;
                            SlewrateMin = CommandNames.PowSlewRateMin;
                        }
                        SlewHeading = "Power Slew Settings";
                        SlewUnits = "(kW/ms)";
                    }

                    // Fetches the slew data using the command set chosen just above, as in
                    // UpdateControlVisiblity.
                    getSlewData();
                }
                {
                    // The current protection limits are read in every operating mode, as the
                    // view shows at least one of them in each.
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.MinValue =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPosMin);
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.MaxValue =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPosMax);
                    // The per-parameter IsJustRead flag is raised just before Value is assigned,
                    // after the range has been loaded.
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.Value =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPos);

                    SelectedDevice.Module.Pons.CurrentProtectionNegative.MinValue =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMin);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.MaxValue =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMax);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.Value =
                     ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNeg);
                }

                // For the voltage protection the order is reversed: Value is read before its Min
                // and Max, and no per-parameter IsJustRead flag is set.
                SelectedDevice.Module.Pons.VoltageProtection.Value =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProtection);
                SelectedDevice.Module.Pons.VoltageProtection.MinValue =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProtectionMin);
                SelectedDevice.Module.Pons.VoltageProtection.MaxValue =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProtectionMax);

                // Sample counts are read as doubles even though they are counts.
                SelectedDevice.Module.Pons.VoltMeasSamples.Value =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsMeasSamplesVolt);

                SelectedDevice.Module.Pons.CurrMeasSamples.Value =
                    ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsMeasSamplesCurr);

                // The raw reply is not parsed here. UpdateValue routes it by command name. The
                // same local is reused later for the isolation relay reply.
                var data = ReadValue.ReadString(SelectedDevice, CommandNames.PonsoutputSense);
                UpdateValue(data, CommandNames.PonsoutputSense);

                // The parallel mode is read only when the unit is parallel and the option says the
                // setting applies.
                if (SelectedDevice.Module.IsParallelUnit && SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable)
                {
                    var Data4 = ReadValue.ReadString(SelectedDevice, CommandNames.PONSSystemParallelMode);
                    UpdateValue(Data4, CommandNames.PONSSystemParallelMode);
                }
                if (SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable)
                {
                    var Data1 = ReadValue.ReadString(SelectedDevice, CommandNames.PONSChassisType);
                    UpdateValue(Data1, CommandNames.PONSChassisType);
                    // This check reads ChassisType after UpdateValue has handled the chassis
                    // reply, so the series mode is fetched only when the stored chassis type is
                    // not PARALLEL.
                    if (SelectedDevice.Module.Pons.ChassisType.ModeEnum != ChassisTypeEnum.PARALLEL)
                    {
                        var Data2 = ReadValue.ReadString(SelectedDevice, CommandNames.PONSSeriesMode);
                        UpdateValue(Data2, CommandNames.PONSSeriesMode);
                    }
                }
                else
                {
                    // Without the chassis-type option the unit is treated as the parallel type and
                    // no chassis or series-mode read is made.
                    IsParallelType = true;
                }

                var Data5 = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitMode);
                UpdateValue(Data5, CommandNames.PonsRemoteInhibitMode);
                // The match is case-insensitive and on a substring, so any reply containing "off"
                // skips the next two reads. For example, "OFF" skips them and "LIVE" reads both.
                // When skipped, the IsEnabled flags on type and state are not touched here.
                if (!Data5.ToLowerInvariant().Contains("off".ToLowerInvariant()))
                {
                    var Data6 = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitType);
                    UpdateValue(Data6, CommandNames.PonsRemoteInhibitType);
                    // The type and state controls are enabled only after their values have been
                    // read while inhibit is active.
                    SelectedDevice.Module.Pons.RemoteInhibitType.IsEnabled = true;

                    var Data7 = ReadValue.ReadString(SelectedDevice, CommandNames.PonsRemoteInhibitState);
                    UpdateValue(Data7, CommandNames.PonsRemoteInhibitState);
                    SelectedDevice.Module.Pons.RemoteInhibitState.IsEnabled = true;
                }

                // The AC input configuration and the isolation relay are each read only when the
                // matching option flag says they apply.
                if (SelectedDevice.Module.MiBEAMOptionParams.ACInputLine_Applicable)
                {
                    var Data8 = ReadValue.ReadString(SelectedDevice, CommandNames.PonsACInputConfig);
                    UpdateValue(Data8, CommandNames.PonsACInputConfig);
                }
                if (SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable)
                {
                    data = ReadValue.ReadString(SelectedDevice, CommandNames.PonsIsolationRelay);
                    UpdateValue(data, CommandNames.PonsIsolationRelay);
                }

                // External analog programming settings are loaded only in the three known
                // operating modes and only when the option supports them.
                if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.OFF ||
                SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE ||
                SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    if (SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable)
                    {
                        ReadExternalProgramSettings();
                    }
                }
            }
            finally
            {
                // Cleared at the end, also when a read throws, so later value changes are
                // treated as user edits.
                IsJustRead(false);
            }
        }
        #endregion

        #region "Update PONS Regulation Mode"
        /// <summary>
        /// Acts only while UpdateRegMode.Update is set. It then refreshes one value from the device
        /// and redraws the regulation panel through UpdateControlVisiblity.
        /// </summary>
        public void UpdateRegulationModeListBox()
        {
            if (UpdateRegMode.Update)
            {
                try
                {
                    // The flag is cleared before the read, so a failing read is not retried until
                    // something raises the flag again.
                    UpdateRegMode.Update = false;
                    // Uses the live-update read path with no cancellation, so the call waits for
                    // the device reply.
                    var data = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.PonsoutputProtFold,
                        CancellationToken.None);
                    UpdateValue(data, CommandNames.PonsoutputProtFold);
                    // Runs only after UpdateValue has stored the new reply, so visibility and slew
                    // selection use the refreshed state. If the read throws, this step is skipped.
                    UpdateControlVisiblity();
                }
                catch (Exception ex)
                {
                    // Errors are logged with their message only and not rethrown, so the caller
                    // gets no sign that the refresh failed.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error,
                        "Error While Regulation Settings Property Changed - " + ex.Message);
                }
            }
        }
        #endregion
        #endregion
    }
}

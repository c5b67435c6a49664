/*
 * Reads the source-mode settings of the selected device back into its model, one value per command
 * through ReadValue, so the configuration screen can show what the device currently holds. It
 * first reads the hard ratings and hard-limit ranges. It then reads the output programming type
 * and the regulation mode. Last, it reads only the limits that fit the model's current operating
 * mode and regulation mode. Bounds are usually written before the value they bound, and each read
 * value is bracketed by its item's IsJustRead flag. Any failed read clears the screen-wide flag
 * and passes the exception to the caller.
 */
using System;
using System.Linq;
using DCRegen.Models;
using Telerik.Windows.Controls;
using System.Windows;
using Telerik.Windows.Data;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    partial class PonsConfigurationViewModel : ViewModelBase
    {
                    /// <summary>
        /// Soure Mode settings.
        /// </summary>
        public void SourceModeSettings()
        {
            // Every device read in this method sits in this block. No value is cached or retried,
            // so the first read that throws stops the sequence and leaves the values read up to
            // that point in the model.
            try
            {
                // Marks the whole screen as being filled from the device. It is switched back at
                // the end of the try block, or in the catch block if a read fails.
                IsJustRead(true);
                // IsSourceMode is set before any device read, so it stays true even if a later
                // read throws.
                IsSourceMode = true;
                // The module ratings come from the device's hard limits and are read before
                // anything else. The ELOAD branch later uses Rating.Volt as the upper bound of the
                // module-level voltage soft limit.
                SelectedDevice.Module.Rating.Volt = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSVoltageHardLimitMax);
                SelectedDevice.Module.Rating.Curr = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSCurrentHardLimitMax);
                SelectedDevice.Module.Rating.CurrNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSCurrentHardLimitMin);
                SelectedDevice.Module.Rating.Power = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSPowerHardLimitMax);
                SelectedDevice.Module.Rating.PowerNeg = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSPowerHardLimitMin);

                // Each range starts at the device's hard limits. In the CV group of the
                // PROGRAMMING and SOURCE branch, Volt is given a narrower range later. For
                // example, with a hard maximum of 80 and a soft limit of 60, Volt ends with the
                // range 0 to 60.
                SelectedDevice.Module.Pons.Volt.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSVoltageHardLimitMin);
                SelectedDevice.Module.Pons.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSVoltageHardLimitMax);
                SelectedDevice.Module.Pons.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSCurrentHardLimitMin);
                SelectedDevice.Module.Pons.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSCurrentHardLimitMax);
                SelectedDevice.Module.Pons.Power.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSPowerHardLimitMin);
                SelectedDevice.Module.Pons.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PONSPowerHardLimitMax);

                // The programming type string from the device goes straight to UpdateValue with
                // its command name, so the model's update logic handles it.
                string ponsOutputProgType = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOutputProgType);
                // check is true only while this one UpdateValue call runs and is false again right
                // after it.
                check = true;
                UpdateValue(ponsOutputProgType, CommandNames.PonsOutputProgType);
                check = false;

                // The regulation mode comes back as text. It is matched against the names of the
                // model's regulation modes just below.
                string PonsRegModeResponse = ReadValue.ReadString(SelectedDevice, CommandNames.PonsoutputProtFold);

                // Every candidate mode is flagged as just read before RegMode changes, and all are
                // cleared afterwards. Whichever entry becomes the new RegMode, and whichever one
                // it replaces, therefore sees the change while flagged.
                SelectedDevice.Module.Pons.RegModes.ForEach(x => x.IsJustRead = true);
                // The match ignores case because both sides are lower-cased with the invariant
                // culture. For example, a response "CvCc" matches a mode named CVCC. When no name
                // matches, FirstOrDefault yields null. A null response throws here, and the catch
                // clears the screen flag and rethrows.
                SelectedDevice.Module.Pons.RegMode = SelectedDevice.Module.Pons.RegModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant() == PonsRegModeResponse.ToLowerInvariant());
                SelectedDevice.Module.Pons.RegModes.ForEach(x => x.IsJustRead = false);

                // The regulation delay is written with its IsJustRead flag set. It is read in
                // every operating mode, including ones that match neither branch below.
                SelectedDevice.Module.Pons.RegDelay.IsJustRead = true;
                SelectedDevice.Module.Pons.RegDelay.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsoutputProtDelay);

                // The operating mode is not read in this method. It is whatever the model already
                // holds. PROGRAMMING and SOURCE share this branch, ELOAD has its own, and any
                // other mode gets only the common reads above.
                if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.PROGRAMMING || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                {
                    // The positive current protection gets its bounds from the device first and
                    // then its value. The same bounds-then-value order is used for most limits
                    // below.
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPosMin);
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPosMax);
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPos);
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = false;

                    // RegMode is dereferenced here. If no mode name matched above, it is null and
                    // the resulting exception goes through the catch. Regulation modes not listed
                    // in this switch, such as CP or CR, read nothing here.
                    switch (SelectedDevice.Module.Pons.RegMode.ModeEnum)
                    {
                        // In the CV group, voltage is the set point. Its range is narrowed from
                        // the hard limits to 0 up to the voltage soft limit.
                        case RegulationModeEnum.CV:
                        case RegulationModeEnum.CVCC:
                        case RegulationModeEnum.CVSerResistance:
                        case RegulationModeEnum.CVCP:                        
                            SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = true;
                            SelectedDevice.Module.Pons.VoltSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageSoftLimit);
                            // The soft limit must be read before this point, because it becomes
                            // the new upper bound. The range is written before Volt.Value, so the
                            // value is assigned against the soft-limit bounds and not the hard
                            // limits set earlier.
                            SelectedDevice.Module.Pons.Volt.MinValue = 0;
                            SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;
                            SelectedDevice.Module.Pons.Volt.IsJustRead = true;
                            SelectedDevice.Module.Pons.Volt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltage);
                            SelectedDevice.Module.Pons.Volt.IsJustRead = false;
                            // MaxValue is written again with the same soft-limit value after
                            // Volt.Value has been written.
                            SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;

                            // The positive current limit gets its bounds from the device before
                            // its value, the same order used for the other limits.
                            SelectedDevice.Module.Pons.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMin);
                            SelectedDevice.Module.Pons.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMax);
                            SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);
                            SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = false;

                            // Only PROGRAMMING reads the negative current limit in this case.
                            // SOURCE leaves it as the model already holds it.
                            if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.PROGRAMMING)

                            {
                                SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                                SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                                SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                                SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;
                            }

                            break;

                        // In the CC group, current is the set point. The high and low current soft
                        // limits are read before the current value, and then the voltage window is
                        // read.
                        case RegulationModeEnum.CC:
                        case RegulationModeEnum.CCCV:
                        case RegulationModeEnum.CCCP:


                            // Each value is written while only its own item's IsJustRead flag is
                            // set, and the flag is cleared right after.
                            SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = true;
                            SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitHigh);
                            SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = false;
                            SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = true;
                            SelectedDevice.Module.Pons.CurrSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitLow);
                            SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = false;
                            SelectedDevice.Module.Pons.Curr.IsJustRead = true;
                            SelectedDevice.Module.Pons.Curr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrent);
                            SelectedDevice.Module.Pons.Curr.IsJustRead = false;

                            // The upper bound of the high voltage limit is read before its value.
                            // Its lower bound is read afterwards, after the low limit's value has
                            // been read as well.
                            SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                            SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                            SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
                            SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                            SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                            // The high limit's lower bound is read only after both values in the
                            // voltage window are in place.
                            SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);

                            // The low voltage limit may go as high as the high limit's maximum.
                            // For example, if VoltageHighLimMax returns 60, VoltLowLim gets the
                            // range VoltageLowLimMin to 60.
                            SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                            SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                            break;

                        // CPCC reads the power soft limits, the power value, the positive current
                        // limit and the voltage window. In SOURCE mode, the source-only switch
                        // further down reads this same set again.
                        case RegulationModeEnum.CPCC:
                            SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = true;
                            SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitHigh);
                            SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = true;
                            SelectedDevice.Module.Pons.PowerSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitLow);
                            SelectedDevice.Module.Pons.Power.IsJustRead = true;
                            SelectedDevice.Module.Pons.Power.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPower);
                            SelectedDevice.Module.Pons.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMin);
                            SelectedDevice.Module.Pons.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMax);
                            SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);

                            SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                            SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                            SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                            SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                            SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                            SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                            break;
                    }

                    // CVSerResistance already went through the CV-group case above. Here it also
                    // reads the voltage window and the series resistance, so Volt and the window
                    // are both filled for this mode.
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

                        SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                        SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                        // The series resistance gets only an upper bound from the device. Its
                        // lower bound is left as the model already holds it.
                        SelectedDevice.Module.Pons.SeriesResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistanceMax);

                        SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = true;
                        SelectedDevice.Module.Pons.SeriesResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistance);
                        SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = false;
                    }

                    // Power limits depend on the mode. In SOURCE mode, the constant-power modes
                    // read their power soft limits, while all other modes read the positive power
                    // limit. PROGRAMMING always reads the positive power limit through the else
                    // branch.
                    if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                    {
                        switch (SelectedDevice.Module.Pons.RegMode.ModeEnum)
                        {
                            // In the constant-power modes, power is the set point, so the power
                            // soft limits, the power value, the positive current limit and the
                            // voltage window are read.
                            case RegulationModeEnum.CP:
                            case RegulationModeEnum.CPCC:
                            case RegulationModeEnum.CPCV:
                                SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = true;
                                SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitHigh);
                                SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = true;
                                SelectedDevice.Module.Pons.PowerSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitLow);
                                SelectedDevice.Module.Pons.Power.IsJustRead = true;
                                SelectedDevice.Module.Pons.Power.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPower);
                                SelectedDevice.Module.Pons.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMin);
                                SelectedDevice.Module.Pons.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMax);
                                SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);

                                SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                                SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                                SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                                SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                                SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                                SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                                break;

                            // Each regulation mode outside the constant-power group, including CV,
                            // CC and CVSerResistance, reads only the positive power limit here.
                            default:
                                SelectedDevice.Module.Pons.PowerPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimitMin);
                                SelectedDevice.Module.Pons.PowerPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimitMax);
                                SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.PowerPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimit);
                                SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = false;
                                break;
                        }
                    }
                    else
                    {
                        // PROGRAMMING reads the positive power limit whatever the regulation mode
                        // is, the same reads as the default case of the SOURCE switch.
                        SelectedDevice.Module.Pons.PowerPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimitMin);
                        SelectedDevice.Module.Pons.PowerPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimitMax);
                        SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimit);
                        SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = false;
                    }

                    // Only PROGRAMMING reads the negative power limit, the negative current limit
                    // and the negative current protection here. In the CV group, the negative
                    // current limit was already read once in the switch above.
                    if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.PROGRAMMING)
                    {
                        SelectedDevice.Module.Pons.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMin);
                        SelectedDevice.Module.Pons.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMax);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimit);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMin);
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMax);
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNeg);
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = false;
                    }
                }
                // else if for Eload
                else if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    // In ELOAD, the negative current protection is read for every regulation mode
                    // before the mode-specific reads. Positive current protection is not read.
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMin);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMax);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNeg);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = false;

                    // The four regulation-mode checks below test disjoint groups of three, so at
                    // most one of them runs. CVSerResistance matches none of them and gets only
                    // the protection read above.
                    if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CVCC || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CVCP)
                    {

                        SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageSoftLimit);
                        // This bound is set on the module-level VoltSoftLimit, not on
                        // Pons.VoltSoftLimit, and it uses the rating read at the start of the
                        // method.
                        SelectedDevice.Module.VoltSoftLimit.MaxValue = SelectedDevice.Module.Rating.Volt;
                        // VoltLowLim is not read in this branch. Volt's lower bound therefore
                        // takes the low limit value the model already holds, and its upper bound
                        // takes the soft limit just read.
                        SelectedDevice.Module.Pons.Volt.MinValue = SelectedDevice.Module.Pons.VoltLowLim.Value;
                        SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;
                        SelectedDevice.Module.Pons.Volt.IsJustRead = true;
                        SelectedDevice.Module.Pons.Volt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltage);
                        SelectedDevice.Module.Pons.Volt.IsJustRead = false;
                        SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;

                        SelectedDevice.Module.Pons.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMin);
                        SelectedDevice.Module.Pons.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMax);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimit);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = false;
                    }
                    // In ELOAD's CC group, the current value, the negative power limit and the
                    // voltage window are read. The current soft limits used in source mode are not
                    // read.
                    if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CCCP)
                    {
                        SelectedDevice.Module.Pons.Curr.IsJustRead = true;
                        SelectedDevice.Module.Pons.Curr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrent);
                        SelectedDevice.Module.Pons.Curr.IsJustRead = false;
                        // The negative power limit is read with bounds before value, the same as
                        // in the CV group above.
                        SelectedDevice.Module.Pons.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMin);
                        SelectedDevice.Module.Pons.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMax);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimit);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = false;

                        SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                        SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                        SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                    }
                    // In ELOAD's constant-power group, power is the set point. It also reads the
                    // negative current limit and the voltage window, where the SOURCE branch reads
                    // the positive current limit instead.
                    if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CP || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CPCC || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CPCV)
                    {
                        SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitHigh);
                        SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = false;
                        SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitLow);
                        SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = false;
                        SelectedDevice.Module.Pons.Power.IsJustRead = true;
                        SelectedDevice.Module.Pons.Power.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPower);
                        SelectedDevice.Module.Pons.Power.IsJustRead = false;
                        // The negative current limit gets its bounds from the device before its
                        // value.
                        SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                        SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                        SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                        SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);                
                    }
                    // The constant-resistance group is read only in ELOAD. None of its values is
                    // bracketed by an item's IsJustRead flag.
                    if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CR || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CRCC || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CRCV)
                    {
                        // The sink resistance gets only an upper bound from the device, read
                        // before its value. Its lower bound is left as the model holds it.
                        SelectedDevice.Module.Pons.SinkResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistanceMax);
                        SelectedDevice.Module.Pons.SinkResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSinkResistance);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                        SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                        SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                        SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                        SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                        SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                        SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                    }
                }
                // Reached only when every read above has succeeded. If a read throws, the
                // catch below clears the flag instead.
                IsJustRead(false);
            }
            catch (Exception)
            {
                // The screen-wide flag is cleared before the exception leaves. Otherwise a failed
                // read would leave the whole screen marked as still being filled from the device.
                IsJustRead(false);
                // The exception is rethrown with its original stack trace, so the caller decides
                // how to report the failed read. Values read before the failure stay in the model.
                throw;
            }
        }
    }
}

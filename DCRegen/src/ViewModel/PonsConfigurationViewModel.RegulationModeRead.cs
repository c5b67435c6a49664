/*
 * Reads the Pons limits, bounds and set values of the selected device through ReadValue.ReadDouble
 * and stores them on SelectedDevice.Module.Pons. The voltage, current and power hard limits are
 * read first. The operating mode (BIDIR and SOURCE, or ELOAD) then picks a branch, and the
 * regulation mode picks which soft limits and set values that branch reads. Soft limits are read
 * before they are used as bounds. For each property the bounds come first, then its own IsJustRead
 * flag, then its value. The view-model's IsJustRead flag spans the whole read.
 */
using System;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using DCRegen.Models;
using Telerik.Windows.Controls.GridView;
using DCRegen.Utility;

namespace DCRegen.ViewModel
{
    partial class PonsConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Takes no arguments and returns nothing; results land on the model of SelectedDevice. If
        /// SelectedDevice or its Module is null, the first property access throws, and the
        /// exception reaches the caller after the flag is lowered.
        /// </summary>
        public void ReadRegulationMOdeData()
        {
            try
            {
                // The flag is raised for the whole read and lowered after the last assignment,
                // or in finally if a read fails, so every property set in between is set while
                // it is on.
                IsJustRead(true);
                // The hard limits are read for every operating mode. Some of these bounds are
                // replaced further down: Volt in the CV-type branches and Curr in the CC-type
                // branches.
                SelectedDevice.Module.Pons.Volt.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PONSVoltageHardLimitMin);
                SelectedDevice.Module.Pons.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PONSVoltageHardLimitMax);
                SelectedDevice.Module.Pons.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PONSCurrentHardLimitMin);
                SelectedDevice.Module.Pons.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PONSCurrentHardLimitMax);

                SelectedDevice.Module.Pons.Power.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PONSPowerHardLimitMin);
                SelectedDevice.Module.Pons.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PONSPowerHardLimitMax);

                // Any other operating mode than BIDIR, SOURCE or ELOAD gets only the hard limits
                // above.
                if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                {
                    // Both BIDIR and SOURCE read the positive current protection: its range first,
                    // then its value.
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPosMin);
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPosMax);
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrentProtectionPositive.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPos);

                    switch(SelectedDevice.Module.Pons.RegMode.ModeEnum)
                    {
                        // The four CV-type modes share one path here. ELOAD's CV check below lists
                        // only CV, CVCC and CVCP, so in ELOAD the CVSerResistance mode reads none
                        // of those values.
                        case RegulationModeEnum.CV:
                        case RegulationModeEnum.CVCC:
                        case RegulationModeEnum.CVSerResistance:
                        case RegulationModeEnum.CVCP:
                            SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = true;
                            // The voltage soft limit is read before Volt's bounds are set, because
                            // Volt's upper bound is taken from it.
                            SelectedDevice.Module.Pons.VoltSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageSoftLimit);
                            // The lower bound is forced to zero, replacing the hard minimum read
                            // above, and the upper bound becomes the soft limit. For example, hard
                            // limits of 5 to 60 and a soft limit of 48 give Volt a range of 0 to
                            // 48.
                            SelectedDevice.Module.Pons.Volt.MinValue = 0D;
                            SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;
                            SelectedDevice.Module.Pons.Volt.IsJustRead = true;
                            SelectedDevice.Module.Pons.Volt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltage);
                            SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;

                            // The positive current limit is read in the order minimum, maximum,
                            // then value, like the other device-bounded properties.
                            SelectedDevice.Module.Pons.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMin);
                            SelectedDevice.Module.Pons.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMax);
                            SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                            SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);

                            // Only BIDIR reads the negative current limit here. SOURCE has no
                            // negative side in this path.
                            if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                            {
                                SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                                SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                                SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                            }
                            break;
                        // Catches every regulation mode not listed above. Only CC, CCCV and CCCP
                        // read anything here; any other mode leaves the switch without reading.
                        default:
                            if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CC ||
                                SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CCCV||
                                SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CCCP)
                            {
                                // Both current soft limits are read before Curr's bounds are
                                // changed, because those bounds are copied from them just below.
                                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = true;
                                SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitHigh);
                                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = true;
                                SelectedDevice.Module.Pons.CurrSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitLow);

                                // BIDIR bounds the current on both ends by the soft limits. SOURCE
                                // replaces only the upper bound, so its lower bound stays at the
                                // hard-limit minimum read above. For example, with a hard minimum
                                // of 0 and soft limits of -5 and 10, BIDIR gives -5 to 10 and
                                // SOURCE gives 0 to 10.
                                if(SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                                {
                                    SelectedDevice.Module.Pons.Curr.MinValue = SelectedDevice.Module.Pons.CurrSoftLimitLow.Value;
                                    SelectedDevice.Module.Pons.Curr.MaxValue = SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value;
                                } else if(SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                                {
                                    SelectedDevice.Module.Pons.Curr.MaxValue = SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value;
                                }

                                // The set current is read only after its bounds have been narrowed
                                // by the soft limits.
                                SelectedDevice.Module.Pons.Curr.IsJustRead = true;
                                SelectedDevice.Module.Pons.Curr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrent);

                                // The voltage high limit gets its maximum before its value and its
                                // minimum after. The voltage low limit gets its value before
                                // either of its bounds.
                                SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                                SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                                SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                                SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                                SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                                // The low limit's upper bound is not read from the device. It
                                // copies the high limit's maximum, so a high-limit maximum of 60
                                // also caps the low limit at 60.
                                SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue ;
                                SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                            }
                            break;
                    }

                    // BIDIR and SOURCE both have the positive power limit.
                    SelectedDevice.Module.Pons.PowerPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsPowerPositiveLimitMin);
                    SelectedDevice.Module.Pons.PowerPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsPowerPositiveLimitMax);
                    SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.PowerPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsPowerPositiveLimit);
                    // The BIDIR-only values are read last: negative power limit, negative current
                    // limit and negative protection. The negative current limit is assigned here
                    // after any earlier read in the switch, so this read is the one that stays.
                    if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                    {
                        // The negative power limit is read only for BIDIR in this branch. ELOAD
                        // reads it in its own branch.
                        SelectedDevice.Module.Pons.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsPowerNegativeLimitMin);
                        SelectedDevice.Module.Pons.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsPowerNegativeLimitMax);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsPowerNegativeLimit);

                        SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsCurrentNegativeLimitMin);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsCurrentNegativeLimitMax);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true ;
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsCurrentNegativeLimit);


                        // The negative current protection is read here only for BIDIR. ELOAD reads
                        // the same four values at the start of its branch.
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.MinValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsCurrentProtectionNegMin);
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.MaxValue = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsCurrentProtectionNegMax);
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.Value = ReadValue.ReadDouble(SelectedDevice,CommandNames.PonsCurrentProtectionNeg);
                    }
                }
                
                
                else if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    // ELOAD reads the negative protection only. It reads no positive protection
                    // and no positive power limit.
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMin);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNegMax);
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrentProtectionNegative.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNeg);
                    // Only CV, CVCC and CVCP take this path; CVSerResistance is not included here.
                    if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CV ||
                        SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CVCC ||
                        SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CVCP)
                    {
                        SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = true;
                        // The soft limit is stored before Volt's upper bound is copied from it.
                        SelectedDevice.Module.Pons.VoltSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageSoftLimit);
                        // This sets the maximum on Module.VoltSoftLimit, not on
                        // Module.Pons.VoltSoftLimit, using the module's voltage rating.
                        SelectedDevice.Module.VoltSoftLimit.MaxValue = SelectedDevice.Module.Rating.Volt;
                        // This branch never reads VoltLowLim, so Volt's lower bound is whatever
                        // VoltLowLim.Value already held on the model. If that is 2 and the soft
                        // limit just read is 48, Volt ranges from 2 to 48.
                        SelectedDevice.Module.Pons.Volt.MinValue = SelectedDevice.Module.Pons.VoltLowLim.Value;
                        SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;
                        SelectedDevice.Module.Pons.Volt.IsJustRead = true;
                        SelectedDevice.Module.Pons.Volt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltage);

                        // In ELOAD's CV-type modes, the negative current and negative power limits
                        // are read with their bounds ahead of their values.
                        SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                        SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);

                        SelectedDevice.Module.Pons.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMin);
                        SelectedDevice.Module.Pons.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMax);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimit);
                    }
                    // This is a separate if, not an else. The two lists of regulation modes share
                    // no member, so at most one of the two blocks runs.
                    if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CC ||
                        SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CCCV ||
                        SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CCCP)
                    {
                        // Only the lower bound changes here, and it comes from
                        // CurrSoftLimitLow.Value, which this path does not read. The upper bound
                        // stays at the hard maximum read at the top. A held soft low of 1 and a
                        // hard maximum of 20 give Curr a range of 1 to 20.
                        SelectedDevice.Module.Pons.Curr.MinValue = SelectedDevice.Module.Pons.CurrSoftLimitLow.Value;
                        SelectedDevice.Module.Pons.Curr.IsJustRead = true;
                        SelectedDevice.Module.Pons.Curr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrent);

                        // The negative power limit is read in the CC-type modes as well. Here its
                        // value is assigned without first raising its own IsJustRead flag.
                        SelectedDevice.Module.Pons.PowerNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMin);
                        SelectedDevice.Module.Pons.PowerNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimitMax);
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimit);

                        // This uses the same high/low voltage limit sequence as the BIDIR/SOURCE
                        // CC branch. The low limit's upper bound again copies the high limit's
                        // maximum.
                        SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                        SelectedDevice.Module.Pons.VoltHighLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMin);
                        SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue ;
                        SelectedDevice.Module.Pons.VoltLowLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLimMin);
                    }
                }
                    // Lowers the flag when the read completes normally. The finally block below
                    // lowers it again.
                    IsJustRead(false);
            }
            catch (Exception)
            {
                // A bare throw passes the exception on unchanged, with its original stack trace.
                // Values assigned before the failing read stay on the model.
                throw;
            }
            finally
            {
                // Runs on every exit, normal or by exception, so the flag is never left raised
                // after this method.
                IsJustRead(false);
            }
        }
    }
}

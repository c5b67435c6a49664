/*
 * Sets which steady-state setpoint, limit and protection fields of the selected device's module
 * are shown, based on the module's operating mode and regulation mode. Each of the three
 * operating-mode branches first hides all setpoint and limit fields and clears the constant-power
 * flag. It then sets the protection fields for that operating mode and reveals only the fields the
 * current regulation mode uses. Because each branch rewrites every field it handles, the method
 * can run again after either mode changes without visibility left over from the earlier mode.
 * Results are written straight onto the module's field objects, and any exception is logged and
 * swallowed.
 */
using System;
using System.Timers;
using System.Windows;
using DCRegen.Models;
using DeviceCommunication;
using Telerik.Windows.Controls;
using DeviceCommunication.Logging;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Control User Interface

        /// <summary>
        /// Control User Interface - Regulation Mode
        /// </summary>
        public void UpdateControlVisiblity()
        {
            // Any exception, such as a null SelectedDevice, Module or OperatingMode, lands in the
            // catch below. Flags already written before the throw keep their new values, so the
            // view can be left partly updated.
            try
            {
                // With no regulation mode selected, nothing is changed at all. Past this check
                // RegMode is non-null, so the later null-conditional reads always reach ModeEnum.
                if (SelectedDevice.Module.RegMode != null)
                {
                    // Bidirectional mode shows both positive and negative limits, because the
                    // module can both source and sink.
                    if ((SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR))
                    {

                        // Hide every setpoint and limit field first, so that only the
                        // regulation-mode branch below decides what is shown. Skipping this reset
                        // would leave fields from a previous mode visible.
                        SelectedDevice.Module.Volt.IsVisible = false;
                        SelectedDevice.Module.VoltHighLim.IsVisible = false;
                        SelectedDevice.Module.VoltLowLim.IsVisible = false;
                        SelectedDevice.Module.VoltSoftLimit.IsVisible = false;
                        
                        SelectedDevice.Module.CurrNegativeLim.IsVisible = false;
                        SelectedDevice.Module.CurrPositiveLim.IsVisible = false;
                        SelectedDevice.Module.Curr.IsVisible = false;
                        SelectedDevice.Module.CurrSoftLimitHigh.IsVisible = false;
                        SelectedDevice.Module.CurrSoftLimitLow.IsVisible = false;

                        SelectedDevice.Module.Power.IsVisible = false;
                        SelectedDevice.Module.PowerSoftLimitHigh.IsVisible = false;
                        SelectedDevice.Module.PowerSoftLimitLow.IsVisible = false;
                        SelectedDevice.Module.PowerNegativeLim.IsVisible = false;
                        SelectedDevice.Module.PowerPositiveLim.IsVisible = false;

                        SelectedDevice.Module.SinkResistance.IsVisible = false;
                        SelectedDevice.Module.SinkResistanceSoftLimit.IsVisible = false;

                        SelectedDevice.Module.SeriesResistance.IsVisible = false;

                        // Both overcurrent protections stay visible in every bidirectional
                        // regulation mode, along with overvoltage.
                        SelectedDevice.Module.OVP.IsVisible = true;
                        SelectedDevice.Module.OCP_Positive.IsVisible = true;
                        SelectedDevice.Module.OCP_Negative.IsVisible = true;

                        // Cleared here and set back to true only by the constant-power branch
                        // below.
                        SelectedDevice.Module.IsCPMode = false;

                        // Voltage-led modes show the voltage setpoint with its soft limit, plus
                        // both current and both power limits. For example, CVCC ends with Volt,
                        // VoltSoftLimit, CurrPositiveLim, CurrNegativeLim, PowerPositiveLim and
                        // PowerNegativeLim visible, plus the three protections.
                        if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVCC || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVCP)
                        {
                            SelectedDevice.Module.Volt.IsVisible = true;
                            SelectedDevice.Module.VoltSoftLimit.IsVisible = true;
                            SelectedDevice.Module.CurrPositiveLim.IsVisible = true;
                            SelectedDevice.Module.CurrNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CCCP)
                        {
                            // Current-led modes swap the voltage setpoint for the high and low
                            // voltage limits and show both current soft limits.
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.Curr.IsVisible = true;
                            SelectedDevice.Module.CurrSoftLimitHigh.IsVisible = true;
                            SelectedDevice.Module.CurrSoftLimitLow.IsVisible = true;
                            SelectedDevice.Module.PowerNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = true;
                        }

                        else if(SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CPCC)
                        {
                            // Only CPCC is handled among the power modes here. CP or CPCV in
                            // bidirectional mode match no branch and leave just the three
                            // protections visible. The two power limits are hidden and the power
                            // soft limits shown instead, and IsCPMode is raised.
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.Power.IsVisible = true;
                            SelectedDevice.Module.CurrPositiveLim.IsVisible = true;
                            SelectedDevice.Module.CurrNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerNegativeLim.IsVisible = false;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = false;
                            SelectedDevice.Module.PowerSoftLimitHigh.IsVisible = true;
                            SelectedDevice.Module.PowerSoftLimitLow.IsVisible = true;
                            SelectedDevice.Module.IsCPMode = true;
                        }

                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVSerResistance)
                        {
                            // Series-resistance mode shows the resistance together with the
                            // voltage setpoint, both voltage limits, the voltage soft limit, and
                            // both current and both power limits.
                            SelectedDevice.Module.SeriesResistance.IsVisible = true;
                            SelectedDevice.Module.Volt.IsVisible = true;
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.CurrPositiveLim.IsVisible = true;
                            SelectedDevice.Module.CurrNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = true;
                            SelectedDevice.Module.VoltSoftLimit.IsVisible = true;
                        }


                    }

                    else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                    {
                        // Source mode uses the same reset as bidirectional mode but reveals only
                        // the positive-side limits and the high soft limits.
                        SelectedDevice.Module.Volt.IsVisible = false;
                        SelectedDevice.Module.VoltHighLim.IsVisible = false;
                        SelectedDevice.Module.VoltLowLim.IsVisible = false;
                        SelectedDevice.Module.VoltSoftLimit.IsVisible = false;

                        SelectedDevice.Module.CurrNegativeLim.IsVisible = false;
                        SelectedDevice.Module.CurrPositiveLim.IsVisible = false;
                        SelectedDevice.Module.Curr.IsVisible = false;
                        SelectedDevice.Module.CurrSoftLimitHigh.IsVisible = false;
                        SelectedDevice.Module.CurrSoftLimitLow.IsVisible = false;

                        SelectedDevice.Module.Power.IsVisible = false;
                        SelectedDevice.Module.PowerSoftLimitHigh.IsVisible = false;
                        SelectedDevice.Module.PowerSoftLimitLow.IsVisible = false;
                        SelectedDevice.Module.PowerNegativeLim.IsVisible = false;
                        SelectedDevice.Module.PowerPositiveLim.IsVisible = false;

                        SelectedDevice.Module.SinkResistance.IsVisible = false;
                        SelectedDevice.Module.SinkResistanceSoftLimit.IsVisible = false;

                        SelectedDevice.Module.SeriesResistance.IsVisible = false;

                        // Only positive overcurrent protection applies when sourcing; the negative
                        // one is hidden.
                        SelectedDevice.Module.OVP.IsVisible = true;
                        SelectedDevice.Module.OCP_Positive.IsVisible = true;
                        SelectedDevice.Module.OCP_Negative.IsVisible = false;

                        // Reset before the regulation-mode branches, so it stays false unless a
                        // power mode matches.
                        SelectedDevice.Module.IsCPMode = false;

                        // For example, CV in source mode shows Volt, VoltSoftLimit,
                        // CurrPositiveLim and PowerPositiveLim; the negative limits stay hidden.
                        if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVCC || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVCP)
                        {
                            SelectedDevice.Module.Volt.IsVisible = true;
                            SelectedDevice.Module.VoltSoftLimit.IsVisible = true;
                            SelectedDevice.Module.CurrPositiveLim.IsVisible = true;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CCCP)
                        {
                            // Only the high current soft limit is shown here, unlike bidirectional
                            // mode where both are.
                            SelectedDevice.Module.Curr.IsVisible = true;
                            SelectedDevice.Module.CurrSoftLimitHigh.IsVisible = true;
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CP || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CPCV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CPCC)
                        {
                            // All three power-led modes share this branch in source mode, and each
                            // of them raises IsCPMode.
                            SelectedDevice.Module.Power.IsVisible = true;
                            SelectedDevice.Module.PowerSoftLimitHigh.IsVisible = true;
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.CurrPositiveLim.IsVisible = true;
                            SelectedDevice.Module.IsCPMode = true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVSerResistance)
                        {
                            // Unlike the bidirectional case, only the low voltage limit is shown
                            // here next to the series resistance.
                            SelectedDevice.Module.Volt.IsVisible = true;
                            SelectedDevice.Module.VoltSoftLimit.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.CurrPositiveLim.IsVisible = true;
                            SelectedDevice.Module.PowerPositiveLim.IsVisible = true;
                            SelectedDevice.Module.SeriesResistance.IsVisible = true;
                        }
                    }
                    

                    else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                    {
                        // Electronic-load mode mirrors source mode on the negative side: negative
                        // limits and low soft limits are revealed instead of positive and high
                        // ones.
                        SelectedDevice.Module.Volt.IsVisible = false;
                        SelectedDevice.Module.VoltHighLim.IsVisible = false;

                        SelectedDevice.Module.VoltLowLim.IsVisible = false;
                        SelectedDevice.Module.VoltSoftLimit.IsVisible = false;

                        SelectedDevice.Module.CurrNegativeLim.IsVisible = false;
                        SelectedDevice.Module.CurrPositiveLim.IsVisible = false;
                        SelectedDevice.Module.Curr.IsVisible = false;
                        SelectedDevice.Module.CurrSoftLimitHigh.IsVisible = false;
                        SelectedDevice.Module.CurrSoftLimitLow.IsVisible = false;

                        SelectedDevice.Module.Power.IsVisible = false;
                        SelectedDevice.Module.PowerSoftLimitHigh.IsVisible = false;
                        SelectedDevice.Module.PowerSoftLimitLow.IsVisible = false;
                        SelectedDevice.Module.PowerNegativeLim.IsVisible = false;
                        SelectedDevice.Module.PowerPositiveLim.IsVisible = false;

                        SelectedDevice.Module.SeriesResistance.IsVisible = false;

                        SelectedDevice.Module.SinkResistance.IsVisible = false;
                        SelectedDevice.Module.SinkResistanceSoftLimit.IsVisible = false;

                        // Only negative overcurrent protection applies when sinking; the positive
                        // one is hidden.
                        SelectedDevice.Module.OVP.IsVisible = true;
                        SelectedDevice.Module.OCP_Positive.IsVisible = false;
                        SelectedDevice.Module.OCP_Negative.IsVisible = true;

                        SelectedDevice.Module.IsCPMode = false;

                        // Voltage-led modes show the voltage setpoint and soft limit with the
                        // negative current and power limits.
                        if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCP)
                        {
                            SelectedDevice.Module.Volt.IsVisible = true;
                            SelectedDevice.Module.VoltSoftLimit.IsVisible = true;
                            SelectedDevice.Module.CurrNegativeLim.IsVisible = true;
                            SelectedDevice.Module.PowerNegativeLim.IsVisible = true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCP)
                        {
                            // CurrSoftLimitHigh is written false again even though the reset above
                            // already hid it. Only the low current soft limit ends up visible.
                            SelectedDevice.Module.Curr.IsVisible = true;
                            SelectedDevice.Module.CurrSoftLimitHigh.IsVisible = false;
                            SelectedDevice.Module.CurrSoftLimitLow.IsVisible = true;
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.PowerNegativeLim.IsVisible =true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CP || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CPCV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CPCC)
                        {
                            // Same pattern for power: the low power soft limit is shown, the high
                            // one stays hidden, and IsCPMode is raised.
                            SelectedDevice.Module.Power.IsVisible = true;
                            SelectedDevice.Module.PowerSoftLimitHigh.IsVisible = false;
                            SelectedDevice.Module.PowerSoftLimitLow.IsVisible = true;
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.CurrNegativeLim.IsVisible = true;
                            SelectedDevice.Module.IsCPMode = true;
                        }
                        else if (SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CR || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CRCV || SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CRCC)
                        {
                            // Resistance modes exist only in this branch and show the sink
                            // resistance, its soft limit, both voltage limits and the negative
                            // current limit. There is no series-resistance branch here; that case
                            // is handled by the check after the operating-mode chain.
                            SelectedDevice.Module.VoltHighLim.IsVisible = true;
                            SelectedDevice.Module.VoltLowLim.IsVisible = true;
                            SelectedDevice.Module.CurrNegativeLim.IsVisible = true;
                            SelectedDevice.Module.SinkResistance.IsVisible = true;
                            SelectedDevice.Module.SinkResistanceSoftLimit.IsVisible = true;
                        }
                    }

                    // Runs after whichever operating-mode branch ran, or none, so
                    // series-resistance mode always ends with SeriesResistance visible. For
                    // example, in electronic-load mode with CVSerResistance, no inner branch
                    // matches and this check is the only one that shows a field.
                    if(SelectedDevice.Module.RegMode?.ModeEnum == RegulationModeEnum.CVSerResistance)
                    {
                        SelectedDevice.Module.SeriesResistance.IsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged at Error severity; the exception is not
                // rethrown, so callers never see the failure.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        #endregion
    }
    
}

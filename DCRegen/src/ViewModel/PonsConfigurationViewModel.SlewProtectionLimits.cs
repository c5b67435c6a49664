/*
 * Pushes edits of the Pons module's slew, protection, output-sense and soft-limit settings to the
 * selected device over SCPI, then reloads each value from the device's reply. Each handler acts
 * only when a setting's "Value" changes. It builds a set command from SlewCommand or a
 * CommandNames entry plus the DeviceParam and ChassisAddress of SelectedDevice, writes it, queries
 * the same command and stores the answer. A setting's IsJustRead flag is shared between a handler
 * and any nested change event that storing the read-back value raises. Set to true before that
 * assignment, it makes the nested call skip the write, so one edit gives one write and one read.
 * Failures are logged, not rethrown, and soft-limit handlers also move the matching setpoint's
 * MaxValue or MinValue to the confirmed limit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using static DeviceCommunication.Logging.Logger;

namespace DCRegen.ViewModel
{
    partial class PonsConfigurationViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Runs when the raising slew rate changes. The device takes both slew rates in one
        /// command, so the falling rate's current value is sent alongside it. Each rate is rounded
        /// to five decimals: raising 0.123456 and falling 1.5 go out as "0.12346,1.50000" after the
        /// command and a space.
        /// </summary>
        private void Pons_RaisingSlewRate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications for any other property name are ignored, so only a changed value
            // causes device traffic.
            if (e.PropertyName == "Value")
            {
                // False means the change came from outside this handler. True means it is the
                // handler's own read-back assignment, which must not be written to the device
                // again.
                if (!SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead)
                {
                    try
                    {
                        // The invariant culture keeps a period as the decimal separator whatever
                        // the user's locale, so the comma only ever separates the two rates.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.RaisingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.Pons.FallingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture));

                        // Set before the assignment below. If storing the read-back value raises
                        // this handler again, that nested call skips the write instead of sending
                        // the command a second time.
                        SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead = true;
                        // Queries the same command and takes the raw reply as text, so both
                        // comma-separated fields are available for splitting.
                        string SlewRate = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        // Field 0 of the reply is the raising rate. A reply without a number in
                        // that field throws here, the exception is logged, and Value keeps what
                        // was entered.
                        SelectedDevice.Module.Pons.RaisingSlewRate.Value = Convert.ToDouble(SlewRate.Split(",")[0], CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                // Runs on every Value change, including after a caught exception, so the flag
                // never stays true and the next edit is written again.
                SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead = false;
            }

        }
        /// <summary>
        /// Mirror of the raising-rate handler, with the same combined command and five-decimal
        /// formatting, but the falling rate is taken from field 1 of the reply.
        /// </summary>
        private void Pons_FallingSlewRate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.RaisingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.Pons.FallingSlewRate.Value.ToString("0.00000", CultureInfo.InvariantCulture));

                        SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead = true;
                        string SlewRate = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        // Index 1 needs at least two comma-separated fields. A one-field reply
                        // raises IndexOutOfRangeException, which the catch logs.
                        SelectedDevice.Module.Pons.FallingSlewRate.Value = Convert.ToDouble(SlewRate.Split(",")[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead = false;
            }

        }


        /// <summary>
        /// Same write-and-read pattern as the rate handlers and the same SlewCommand, but times use
        /// the invariant culture's default conversion instead of a fixed five decimals. For
        /// example, 0.001 and 0.002 go out as "0.001,0.002".
        /// </summary>
        private void Pons_RaisingSlewTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.RaisingSlewTime.Value.ToString(CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.Pons.FallingSlewTime.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead = true;
                        string SlewRate = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        // Field 0 of the reply is stored as the raising time.
                        SelectedDevice.Module.Pons.RaisingSlewTime.Value = Convert.ToDouble(SlewRate.Split(",")[0], CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead = false;
            }

        }
        /// <summary>
        /// Falling-time counterpart: it sends both times and keeps field 1 of the reply.
        /// </summary>
        private void Pons_FallingSlewTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.RaisingSlewTime.Value.ToString(CultureInfo.InvariantCulture) + "," + SelectedDevice.Module.Pons.FallingSlewTime.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead = true;
                        string SlewRate = ReadValue.ReadString(SelectedDevice, SlewCommand);
                        SelectedDevice.Module.Pons.FallingSlewTime.Value = Convert.ToDouble(SlewRate.Split(",")[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Slew Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead = false;
            }

        }


        /// <summary>
        /// Writes the voltage protection value on its own and reads it back as a number through
        /// ReadDouble, so no reply splitting is needed.
        /// </summary>
        private void Pons_VoltProtection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.VoltageProtection.IsJustRead)
                {
                    try
                    {
                        // Single values use the default invariant conversion, so 12.5 is sent as
                        // "12.5" after the command and a space.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltageProtection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.VoltageProtection.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.VoltageProtection.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltageProtection.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProtection);
                        // Cleared here on the success path. The reset after the catch covers the
                        // path where the write or read throws before reaching this line.
                        SelectedDevice.Module.Pons.VoltageProtection.IsJustRead = false;
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Protection Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.VoltageProtection.IsJustRead = false;
            }

        }
        /// <summary>
        /// Same single-value pattern for the positive current protection limit, using
        /// PonsCurrentProtectionPos for both the write and the query.
        /// </summary>
        private void Pons_CurrentProtectionPositive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentProtectionPos, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.CurrentProtectionPositive.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrentProtectionPositive.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionPos);
                        SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = false;
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Protection Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.CurrentProtectionPositive.IsJustRead = false;
            }

        }
        /// <summary>
        /// Same pattern for the negative current protection limit. Positive and negative are
        /// separate commands, so changing one does not resend the other.
        /// </summary>
        private void Pons_CurrentProtectionNegative_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentProtectionNeg, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.CurrentProtectionNegative.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProtectionNeg);
                        SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = false;
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage Protection Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.CurrentProtectionNegative.IsJustRead = false;
            }

        }
        /// <summary>
        /// Sends the text form of OutputSense after the command and queries the same command. The
        /// setting is not assigned from the reply, so no read-back change event follows for
        /// IsJustRead to suppress. The flag is only touched inside the try.
        /// </summary>
        private void Pons_OutputSense_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.OutputSense.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsoutputSense, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.OutputSense?.ToString());
                        string Response = ReadValue.ReadString(SelectedDevice, CommandNames.PonsoutputSense);
                        SelectedDevice.Module.Pons.OutputSense.IsJustRead = true;
                        SelectedDevice.Module.Pons.OutputSense.IsJustRead = false;
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While OutputSense Changed - " + ex.Message);
                    }
                }
            }

        }
        /// <summary>
        /// Writes the voltage soft limit, reads back what the device holds and makes that the upper
        /// bound of the voltage setpoint. Here the try also wraps the IsJustRead check. If 30 is
        /// written and the device replies 25, both VoltSoftLimit.Value and Volt.MaxValue end at 25.
        /// </summary>
        private void Pons_Volt_Soft_Limit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (!SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltageSoftLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.VoltSoftLimit.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageSoftLimit);
                        SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = false;

                        // Uses the read-back value, not the entered one, so the setpoint's upper
                        // bound matches the device. If the write or read throws, this line is
                        // skipped and the bound keeps its previous value.
                        SelectedDevice.Module.Pons.Volt.MaxValue = SelectedDevice.Module.Pons.VoltSoftLimit.Value;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Voltage SoftLimit Changed - " + ex.Message);
                }
                // Clears the flag once both the outer and the nested call have finished, also
                // after a failed write or read.
                SelectedDevice.Module.Pons.VoltSoftLimit.IsJustRead = false;
            }

        }
        /// <summary>
        /// Current high soft limit: the same write, read-back and flag handling as the voltage soft
        /// limit, with the confirmed value becoming Curr.MaxValue.
        /// </summary>
        private void Pons_Curr_Soft_Limit_High_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (!SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentSoftLimitHigh, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitHigh);
                        SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = false;

                        // Applied only after a successful read, so a failed exchange leaves the
                        // current setpoint's upper bound unchanged.
                        SelectedDevice.Module.Pons.Curr.MaxValue = SelectedDevice.Module.Pons.CurrSoftLimitHigh.Value;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Current High SoftLimit Changed - " + ex.Message);
                }
                SelectedDevice.Module.Pons.CurrSoftLimitHigh.IsJustRead = false;
            }

        }
        /// <summary>
        /// Current low soft limit: the confirmed value becomes Curr.MinValue, so this handler and
        /// the high-limit handler together set the current setpoint's range.
        /// </summary>
        private void Pons_Curr_Soft_Limit_Low_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (!SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentSoftLimitLow, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.CurrSoftLimitLow.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentSoftLimitLow);
                        SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = false;

                        // Only the lower bound moves here. Curr.MaxValue is left to the high-limit
                        // handler, and neither handler checks that the low limit stays below the
                        // high one.
                        SelectedDevice.Module.Pons.Curr.MinValue = SelectedDevice.Module.Pons.CurrSoftLimitLow.Value;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Current low SoftLimit Changed - " + ex.Message);
                }
                SelectedDevice.Module.Pons.CurrSoftLimitLow.IsJustRead = false;
            }

        }
        /// <summary>
        /// Power high soft limit, written and read back like the others, with the confirmed value
        /// applied to Power.MaxValue.
        /// </summary>
        private void Pons_Power_High_SoftLimit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (!SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsPowerSoftLimitHigh, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitHigh);
                        SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = false;
                        // The flag is already false when this bound is set, so the assignment is
                        // not treated as a read-back by any handler watching the power limit.
                        SelectedDevice.Module.Pons.Power.MaxValue = SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Power SoftLimit Changed - " + ex.Message);
                }
                SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = false;
            }

        }
        /// <summary>
        /// Power low soft limit, with the confirmed value applied to Power.MinValue after
        /// read-back.
        /// </summary>
        private void Pons_Power_Low_SoftLimit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (!SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsPowerSoftLimitLow, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.PowerSoftLimitLow.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitLow);
                        SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = false;
                        SelectedDevice.Module.Pons.Power.MinValue = SelectedDevice.Module.Pons.PowerSoftLimitLow.Value;

                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Power SoftLimit Changed - " + ex.Message);
                }
                SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = false;
            }

        }
        /// <summary>
        /// The sink resistance soft limit is written and read back like the other limits, but no
        /// setpoint bound is updated from it here.
        /// </summary>
        private void Pons_ResistanceSoftLimit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (!SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsSinkResistanceLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.SinkResistanceSoftLimit.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsJustRead = true;
                        SelectedDevice.Module.Pons.SinkResistanceSoftLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSinkResistanceLim);
                        SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(LogSeverity.Error, "Error While Resistance SoftLimit Changed - " + ex.Message);
                }
                // Same final reset as the other soft-limit handlers. It runs whether the exchange
                // succeeded, failed or was skipped as a nested read-back.
                SelectedDevice.Module.Pons.SinkResistanceSoftLimit.IsJustRead = false;
            }

        }
    }
}

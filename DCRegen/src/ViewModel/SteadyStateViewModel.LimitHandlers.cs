/*
 * Pushes user edits of protection, limit, regulation-mode and programming-type settings to the
 * selected device, then reads the device's value back into the model. Every numeric handler acts
 * only on "Value" changes and skips the write while the value's IsBackgroundUpdate flag is set.
 * Otherwise it writes the value with invariant formatting, reads the device's value back, stores
 * it through BackgroundUpdateValue and then clears the flag. Module_PropertyChanged does the same
 * for RegMode and ProgrammingType, using IsJustRead as the guard, and on success raises an Update
 * flag. UpdateRegulationModeListBox and UpdateProgrammingTypeListBox later consume that flag: they
 * re-read the setting, refresh control visibility and send a MultiDeviceViewUpdateMessageItem.
 * Soft-limit handlers also copy the confirmed limit into the Min or Max bound of the matching
 * Volt, Curr or Power value, and every failure is logged as critical and swallowed.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        #region "Property Changed"
        /// <summary>
        /// Unlike the other handlers, the write uses a fixed command text rather than
        /// SetSCPICommand, so neither DeviceParam nor ChassisAddress goes into the command header.
        /// </summary>
        private void OVP2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The value objects raise other property notifications too; only a change of the value
            // itself is sent to the device.
            if (e.PropertyName == "Value")
            {
                // A set flag marks a change that should not be written. If BackgroundUpdateValue
                // below raises a nested "Value" change while the flag is set, that nested call
                // skips the write and clears the flag.
                if (!SelectedDevice.Module.OVP2.IsBackgroundUpdate)
                {
                    try
                    {
                        // Invariant culture keeps the decimal point a '.', whatever the UI locale;
                        // 12.5 would otherwise be formatted as "12,5" under a locale that uses
                        // decimal commas.
                        SelectedDevice.CommunicationService.Write($"sour:volt:prot2 {SelectedDevice.Module.OVP2.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        // The reply is split on commas and the second field is parsed. For a reply
                        // "x,12.5" the split gives ["x","12.5"] and Volt becomes 12.5. A reply
                        // without a comma throws at index [1], which lands in the catch below.
                        double Volt = Convert.ToDouble(ReadValue.ReadString(SelectedDevice, CommandNames.VoltageProtection).ToString().Split(",")[1], System.Globalization.CultureInfo.InvariantCulture);

                        // The model takes the number the device reports rather than the one the
                        // user entered, so the shown value follows the device's own setting.
                        SelectedDevice.Module.OVP2.BackgroundUpdateValue(Volt);
                    }
                    catch (Exception exp)
                    {
                        // On any failure the read-back is skipped, so the model keeps the
                        // user-entered value without device confirmation.
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Voltage Protection Property Changed - " + exp.Message);
                    }
                }
                // Cleared whether or not the write succeeded, so the flag suppresses at most the
                // current change and the next user edit is written again.
                SelectedDevice.Module.OVP2.IsBackgroundUpdate = false;
            }
        }

        private void OCP_Positive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.OCP_Positive.IsBackgroundUpdate)
                {
                    try
                    {
                        // SetSCPICommand builds the command header from the command name, the
                        // device parameters and the chassis address, and the value follows after
                        // one space.
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.CurrentProtectionPos, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.OCP_Positive.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        // ReadDouble queries the same command name that was just written, so the
                        // read-back reports the setting this handler changed.
                        double CurrentProtectionValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPos);

                        SelectedDevice.Module.OCP_Positive.BackgroundUpdateValue(CurrentProtectionValue);
                    }
                    catch (Exception exp)
                    {
                        // The message text is shared only loosely with the other handlers, so the
                        // log entry names the protection type but not the value that failed.
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Current Protection Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.OCP_Positive.IsBackgroundUpdate = false;
            }
        }

        private void OCP_Negative_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.OCP_Negative.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.CurrentProtectionNeg, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.OCP_Negative.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        // The negative limit is read back separately, so a device-side adjustment
                        // of it is reflected only in OCP_Negative.
                        double CurrentProtectionValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNeg);

                        SelectedDevice.Module.OCP_Negative.BackgroundUpdateValue(CurrentProtectionValue);
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Current Negative Protection Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.OCP_Negative.IsBackgroundUpdate = false;
            }
        }

        private void Power_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Power.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.Power, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.Power.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        // Power here is the setpoint value itself, whose Min and Max bounds are
                        // set by the power soft-limit handlers further down.
                        double Power = ReadValue.ReadDouble(SelectedDevice, CommandNames.Power);

                        SelectedDevice.Module.Power.BackgroundUpdateValue(Power);
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Power Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.Power.IsBackgroundUpdate = false;
            }
        }

        private void PowerPositive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PowerPositiveLim.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.PowerPositiveLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {(SelectedDevice.Module.PowerPositiveLim.Value).ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        // The positive and negative power limits are independent commands, each
                        // with its own write and read-back.
                        double PowerPositiveLimit = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerPositiveLimit);

                        SelectedDevice.Module.PowerPositiveLim.BackgroundUpdateValue(PowerPositiveLimit);
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Power Positive Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.PowerPositiveLim.IsBackgroundUpdate = false;
            }
        }

        private void PowerNeg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PowerNegativeLim.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.PowerNegativeLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {(SelectedDevice.Module.PowerNegativeLim.Value).ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        double PowerNegativeLimit = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerNegativeLimit);

                        SelectedDevice.Module.PowerNegativeLim.BackgroundUpdateValue(PowerNegativeLimit);
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Power Negative Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.PowerNegativeLim.IsBackgroundUpdate = false;
            }
        }

        private void SeriesResistance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.SeriesResistance.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.SeriesResistance, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.SeriesResistance.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        // The read-back follows the same pattern as the limits: the device's
                        // reported resistance replaces the entered one.
                        double SeriesResistance = ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistance);
                        
                        SelectedDevice.Module.SeriesResistance.BackgroundUpdateValue(SeriesResistance);
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Series Resistance Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.SeriesResistance.IsBackgroundUpdate = false;
            }
        }

        #region "Steady State Common Commands"

        /// <summary>
        /// One handler serves the whole Module, so it dispatches on PropertyName. Both branches
        /// write only selections that were not just read from the device.
        /// </summary>
        private void Module_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RegMode")
            {
                if (SelectedDevice.Module.RegMode != null)
                {
                    // IsJustRead marks a mode loaded from the device, which must not be echoed
                    // back as a write.
                    if (!SelectedDevice.Module.RegMode.IsJustRead)
                    {
                        try
                        {
                            // A demo device receives the mode's Name text. A real device receives
                            // the integer of the RegulationModeEnum member whose name equals
                            // ModeEnum's name; if no member of that name exists, Enum.Parse throws
                            // and the error is logged.
                            if (SelectedDevice.isDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.OutputProtectionMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.RegMode.Name}");
                            }
                            else
                            {
                                SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.OutputProtectionMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {((int)Enum.Parse(typeof(RegulationModeEnum), SelectedDevice.Module.RegMode.ModeEnum.ToString())).ToString()}");
                            }
                            // Set only after a successful write; it asks
                            // UpdateRegulationModeListBox to re-read the mode the device actually
                            // applied.
                            updateRegulationModeListbox.Update = true;
                        }
                        catch (Exception exp)
                        {
                            Logger.Log(Logger.LogSeverity.Critical, "Error While Regulation settings Property Changed - " + exp.Message);
                        }
                    }
                    // Reset for every RegMode change that reaches here, so the just-read marker
                    // covers only one notification.
                    SelectedDevice.Module.RegMode.IsJustRead = false;
                }
            }


            if (e.PropertyName == "ProgrammingType")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.ProgrammingType.IsJustRead)
                    {
                        try
                        {
                            // Programming type is always sent by Name, with no demo or real-device
                            // distinction.
                            SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.OutputProgType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.ProgrammingType.Name}");
                            // Signals UpdateProgrammingTypeListBox that a re-read is due, and is
                            // skipped if the write threw.
                            UpdateProgrammingTypeListbox.Update = true;
                        }
                        catch (Exception exp)
                        {
                            Logger.Log(Logger.LogSeverity.Critical, "Error While Programming Type Property Changed - " + exp.Message);
                        }
                    }
                }

                // As with RegMode, the just-read marker is consumed by one notification whether or
                // not a write was attempted.
                SelectedDevice.Module.ProgrammingType.IsJustRead = false;
            }
        }
        /// <summary>
        /// Does nothing unless Module_PropertyChanged has raised the flag after a successful mode
        /// write. The device read, UpdateValue and UpdateControlVisiblity run on a thread-pool
        /// task, and only the message send is posted to the UI dispatcher.
        /// </summary>
        public void UpdateRegulationModeListBox()
        {
            if (updateRegulationModeListbox.Update)
            {
                try
                {
                    // Cleared before the task is started, so a second call made while the read is
                    // still running does not start another read.
                    updateRegulationModeListbox.Update = false;
                    Task.Run(() =>
                    {
                        string mode = ReadValue.ReadString(SelectedDevice, CommandNames.OutputProtectionMode);
                        UpdateValue(mode, CommandNames.OutputProtectionMode);
                        UpdateControlVisiblity();
                        // BeginInvoke queues the send without waiting, so listeners of the message
                        // handle it on the UI thread after this task has moved on.
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            WeakReferenceMessenger.Default.Send<MultiDeviceViewUpdateMessageItem>();
                        });
                    });
                }
                catch (Exception exp)
                {
                    Logger.Log(Logger.LogSeverity.Critical, "Error While Regulation Settings Property Changed - " + exp.Message);
                }
            }
        }

        /// <summary>
        /// Synchronous counterpart of UpdateRegulationModeListBox: the read, the visibility update
        /// and the message all run on the caller's thread.
        /// </summary>
        public void UpdateProgrammingTypeListBox()
        {
            if (UpdateProgrammingTypeListbox.Update)
            {
                try
                {
                    // Cleared before the read, so a read that throws is not retried on the next
                    // call until another programming-type write raises the flag again.
                    UpdateProgrammingTypeListbox.Update = false;
                    string val = ReadValue.ReadString(SelectedDevice, CommandNames.OutputProgType);
                    UpdateValue(val, CommandNames.OutputProgType);
                    UpdateControlVisiblity();
                    WeakReferenceMessenger.Default.Send<MultiDeviceViewUpdateMessageItem>();
                }
                catch (Exception exp)
                {
                    Logger.Log(Logger.LogSeverity.Critical, "Error While Programming Type Property Changed - " + exp.Message);
                }
            }
        }

        private void VoltSoftLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.VoltSoftLimit.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.VoltageSoftLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.VoltSoftLimit.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        double VoltMax = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageSoftLimit);
                        
                        SelectedDevice.Module.VoltSoftLimit.BackgroundUpdateValue(VoltMax);

                        // The confirmed soft limit becomes the upper bound of the voltage
                        // setpoint; a limit read back as 60 sets Volt.MaxValue to 60. It is
                        // reached only if the write and read both succeeded.
                        SelectedDevice.Module.Volt.MaxValue = SelectedDevice.Module.VoltSoftLimit.Value;
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Voltage Soft Limit Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.VoltSoftLimit.IsBackgroundUpdate = false;

            }
        }

        private void CurrSoftLimitHigh_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.CurrSoftLimitHigh.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.CurrentSoftLimitHigh, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.CurrSoftLimitHigh.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        double CurrMax = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentSoftLimitHigh);
                        
                        SelectedDevice.Module.CurrSoftLimitHigh.BackgroundUpdateValue(CurrMax);

                        // Caps the current setpoint at the confirmed high soft limit, taken from
                        // the model after the read-back rather than from the entered value.
                        SelectedDevice.Module.Curr.MaxValue = SelectedDevice.Module.CurrSoftLimitHigh.Value;
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While CurrentNegative Soft Limit Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.CurrSoftLimitHigh.IsBackgroundUpdate = false;

            }
        }

        private void CurrSoftLimitLow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.CurrSoftLimitLow.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.CurrentSoftLimitLow, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {(SelectedDevice.Module.CurrSoftLimitLow.Value).ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        double CurrMin = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentSoftLimitLow);

                        SelectedDevice.Module.CurrSoftLimitLow.BackgroundUpdateValue(CurrMin);

                        // The low soft limit sets the current setpoint's lower bound. With high
                        // and low confirmed as 10 and -10, Curr is bounded to the range -10 to 10.
                        SelectedDevice.Module.Curr.MinValue = SelectedDevice.Module.CurrSoftLimitLow.Value;
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While CurrentNegative Soft Limit Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.CurrSoftLimitLow.IsBackgroundUpdate = false;

            }

        }

        private void PowerSoftLimitHigh_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PowerSoftLimitHigh.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.PowerSoftLimitHigh, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.PowerSoftLimitHigh.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        double PowMax = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSoftLimitHigh);

                        SelectedDevice.Module.PowerSoftLimitHigh.BackgroundUpdateValue(PowMax);

                        // Upper bound of the power setpoint follows the device-confirmed high soft
                        // limit.
                        SelectedDevice.Module.Power.MaxValue = SelectedDevice.Module.PowerSoftLimitHigh.Value;
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Power Soft Limit Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.PowerSoftLimitHigh.IsBackgroundUpdate = false;

            }
        }

        private void PowerSoftLimitLow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PowerSoftLimitLow.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.PowerSoftLimitLow, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.PowerSoftLimitLow.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                        double PowMin = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerSoftLimitLow);
                        
                        SelectedDevice.Module.PowerSoftLimitLow.BackgroundUpdateValue(PowMin);

                        // Lower bound of the power setpoint follows the device-confirmed low soft
                        // limit. As with the others, a failed write or read leaves the previous
                        // bound in place.
                        SelectedDevice.Module.Power.MinValue = SelectedDevice.Module.PowerSoftLimitLow.Value;
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LogSeverity.Critical, "Error While Power Soft Limit Property Changed - " + exp.Message);
                    }
                }
                SelectedDevice.Module.PowerSoftLimitLow.IsBackgroundUpdate = false;

            }
        }

        #endregion
        #endregion
    }
}

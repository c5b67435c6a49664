/*
 * Pushes the Pons operating mode, setpoints, limits and slew settings from the view model to the
 * selected device, then reads each value back so the model shows what the device actually
 * accepted. Each change goes out as an SCPI command built by SCPICommandNames.SetSCPICommand,
 * followed by a space and the value, and is read back through ReadValue. The IsJustRead flag on
 * each model object marks a value that came from the device, so the change handlers skip writing
 * it straight back. getSlewData only reads, while OnSlewModeChanged and OnSlewTypeChanged write
 * first and then reread the same slew range and value pair.
 */
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.ViewModel;
using DCRegen.Views;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DeviceCommunication.Logging;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    internal partial class PonsConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Writes the chosen operating mode and then re-syncs the model from the device's reply.
        /// BATSIM, BATTEST and PVSIM are sent only when IsParallelType is true or the module is a
        /// standalone unit; otherwise the user gets an alert and nothing is written. Every other
        /// option is written without a check. Afterwards the mode is looked up again from the
        /// reply, and that mode decides how much of the configuration is reread.
        /// </summary>
        private void SetModetoDevice(Options<OperatingModeEnum> option)
        {
            string response = "";
            // The option text is compared exactly and with case, so only these three spellings
            // take the guarded path; anything else goes to the unconditional write below.
            if (option.Text == "BATSIM" || option.Text == "BATTEST" || option.Text == "PVSIM")
            {
                if (IsParallelType == false)
                {
                    // A non-parallel chassis still accepts these modes when the module reports
                    // StandaloneUnit.
                    if (SelectedDevice.Module.StandaloneUnit)
                    {
                        // The command goes out as the SetSCPICommand text, a space and the option
                        // text, e.g. "<command> PVSIM".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsOperatingMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + option.Text);
                        response = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOperatingMode);
                        // The reply is matched loosely: the first mode whose Name contains the
                        // reply, ignoring case, is chosen. A reply of "source" selects a mode
                        // named "SOURCE" or any longer name containing that text, and list order
                        // decides ties.
                        SelectedDevice.Module.Pons.OperatingMode = SelectedDevice.Module.Pons.OperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(response.ToLowerInvariant()));

                    }
                    else
                    {
                        // Dispatcher.Invoke runs the alert on the UI thread and returns only after
                        // the delegate has finished, so this path also works when the method runs
                        // on another thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            RadWindow.Alert(new DialogParameters { Content = "Selected Operating Mode is not Applicable in Series Mode" + Environment.NewLine + "Change Chassis Type to Parallel and select again.", Owner = Application.Current.MainWindow });
                        });
                        // No command was sent, so the device's current mode is read back to
                        // restore the model to it.
                        response = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOperatingMode);
                    }
                }
                else
                {
                    #region SetCommandtoDevice
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsOperatingMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + option.Text);
                    response = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOperatingMode);
                    SelectedDevice.Module.Pons.OperatingMode = SelectedDevice.Module.Pons.OperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(response.ToLowerInvariant()));
                    #endregion
                }
            }
            else
            {
                #region SetCommandtoDevice
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsOperatingMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + option.Text);
                response = ReadValue.ReadString(SelectedDevice, CommandNames.PonsOperatingMode);
                SelectedDevice.Module.Pons.OperatingMode = SelectedDevice.Module.Pons.OperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(response.ToLowerInvariant()));
                #endregion
            }

            // Repeats the lookup on whichever reply the branch above produced, so mode is the
            // device's reported mode even on the rejected path.
            var mode = SelectedDevice.Module.Pons.OperatingMode = SelectedDevice.Module.Pons.OperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(response.ToLowerInvariant()));

            // Only SOURCE, SLAVE and ELOAD trigger a full Initialize. For them, the common
            // settings, source settings and control visibility are refreshed only when the mode is
            // applicable.
            if (mode.ModeEnum == OperatingModeEnum.SOURCE || mode.ModeEnum == OperatingModeEnum.SLAVE || mode.ModeEnum == OperatingModeEnum.ELOAD)
            {
                try
                {
                    // Initialize runs first so the refreshes below work on freshly prepared state;
                    // if it throws, they are skipped.
                    Initialize();

                    if (mode.IsApplicable)
                    {
                        ReadPonsCommonSetting();
                        SourceModeSettings();
                        UpdateControlVisiblity();
                    }
                }
                catch (Exception ex) 
                {
                    // Failures here are logged at Info severity and swallowed, so the mode stays
                    // set even if the refresh stops partway.
                    Logger.Log(Logger.LogSeverity.Info, ex.Message);
                }

            }
            else
            {
                // Other modes skip Initialize and only reread the shared settings.
                ReadPonsCommonSetting();
            }

            // Clears the flag on every mode option so the next selection by the user counts as a
            // user change again.
            SelectedDevice.Module.Pons.OperatingModes.ForEach(x => x.IsJustRead = false);

        }

        /// <summary>
        /// Sends a new voltage setpoint when the model's Volt value changes, then replaces the
        /// model value with what the device reports. Events for any other property name are
        /// ignored.
        /// </summary>
        private void Pons_Volt_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // A true flag means the value was just loaded from the device, so writing it back
                // would only echo it.
                if (!SelectedDevice.Module.Pons.Volt.IsJustRead)
                {
                    try
                    {
                        // InvariantCulture keeps '.' as the decimal separator, so 12.5 goes out as
                        // "12.5" even where the machine's culture would write "12,5".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.Volt.Value.ToString(CultureInfo.InvariantCulture));
                        // The flag is raised before the read-back assignment. If that assignment
                        // raises this same event again, the nested call sees the flag and skips
                        // the write.
                        SelectedDevice.Module.Pons.Volt.IsJustRead = true;
                        SelectedDevice.Module.Pons.Volt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltage);
                        SelectedDevice.Module.Pons.Volt.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        // A failed write or read is logged and swallowed, and the model keeps the
                        // value the user entered.
                        Logger.Log(Logger.LogSeverity.Error, "Error While volatage Changed - " + Ex.Message);
                    }
                }
                // The flag is cleared on every pass, so a flag set by a bulk read elsewhere
                // suppresses only one write.
                SelectedDevice.Module.Pons.Volt.IsJustRead = false;
            }
        }
        /// <summary>
        /// Same write-then-read-back cycle as the voltage handler, applied to the upper voltage
        /// limit with its own command name.
        /// </summary>
        private void Pons_Volt_High_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.VoltHighLim.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltageHighLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.VoltHighLim.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                        SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While volatage Changed - " + Ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;
            }
        }
        /// <summary>
        /// Same cycle for the lower voltage limit, guarded by that field's own flag.
        /// </summary>
        private void Pons_Volt_Low_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.VoltLowLim.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltageLowLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.VoltLowLim.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                        SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While volatage Changed - " + Ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same cycle for the current setpoint. The device's reading replaces the entered value, so
        /// any value the device adjusts shows up in the model.
        /// </summary>
        private void Pons_Curr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.Curr.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrent, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.Curr.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.Curr.IsJustRead = true;
                        SelectedDevice.Module.Pons.Curr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrent);
                        SelectedDevice.Module.Pons.Curr.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Current Changed - " + Ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.Curr.IsJustRead = false;
            }
        }
        /// <summary>
        /// Same cycle for the positive current limit.
        /// </summary>
        private void Pons_Curr_Positive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentPositiveLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.CurrPositiveLim.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);
                        SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Current Positive Changed - " + Ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = false;
            }
        }
        /// <summary>
        /// Same cycle for the negative current limit, using the value exactly as formatted by
        /// ToString.
        /// </summary>
        private void Pons_Curr_Negative_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentNegativeLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.CurrNegativeLim.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                        SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Current Negative Changed - " + Ex.Message);
                    }
                }
                SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same cycle for the power setpoint.
        /// </summary>
        private void Pons_Power_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.Power.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsPower, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.Power.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.Power.IsJustRead = true;
                        SelectedDevice.Module.Pons.Power.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPower);
                        SelectedDevice.Module.Pons.Power.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Power Changed - " + Ex.Message);
                    }
                }

                SelectedDevice.Module.Pons.Power.IsJustRead = false;
            }
        }
        /// <summary>
        /// Same cycle for the positive power limit.
        /// </summary>
        private void Pons_Power_Positive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsPowerPositiveLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.PowerPositiveLim.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerPositiveLimit);
                        SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Current Positive Changed - " + Ex.Message);
                    }
                }

                SelectedDevice.Module.Pons.PowerPositiveLim.IsJustRead = false;
            }
        }
        /// <summary>
        /// Same cycle for the negative power limit.
        /// </summary>
        private void Pons_Power_Negative_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsPowerNegativeLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.PowerNegativeLim.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = true;
                        SelectedDevice.Module.Pons.PowerNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerNegativeLimit);
                        SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Current Negative Changed - " + Ex.Message);
                    }
                }

                SelectedDevice.Module.Pons.PowerNegativeLim.IsJustRead = false;
            }
        }


        /// <summary>
        /// Same cycle for the sink resistance value.
        /// </summary>
        private void Pons_Resistance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Pons.SinkResistance.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsSinkResistance, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.SinkResistance.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.SinkResistance.IsJustRead = true;
                        SelectedDevice.Module.Pons.SinkResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSinkResistance);
                        SelectedDevice.Module.Pons.SinkResistance.IsJustRead = false;
                    }
                    catch (Exception Ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Sink Resistance Changed - " + Ex.Message);
                    }
                }

                SelectedDevice.Module.Pons.SinkResistance.IsJustRead = false;
            }
        }

        #region copyinDevice
        /// <summary>
        /// Writes the newly selected slew mode, then reloads the slew mode, the slew range and the
        /// rising/falling pair for the current slew type. It does nothing while the selection
        /// carries the IsJustRead flag or has no Name, and any exception raised in the body is
        /// discarded.
        /// </summary>
        public void OnSlewModeChanged()
        {
            try
            {
                if (SelectedDevice.Module.Pons.SlewMode.IsJustRead == false)
                {
                    if (SelectedDevice.Module.Pons.SlewMode.Name != null)
                    {
                        // A demo device receives the enum member's name; a real device receives
                        // its numeric value.
                        if (SelectedDevice.IsDemoDevice == true)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewModeCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.SlewMode.ModeEnum);
                        }
                        else
                        {
                            // Enum.Parse of the member's own name gives back the same member, so
                            // the cast sends its underlying integer, e.g. "<command> N" for a
                            // member whose value is N.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(SlewModeCommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (int)Enum.Parse(typeof(SlewModeEnum), SelectedDevice.Module.Pons.SlewMode.ModeEnum.ToString()));
                        }
                        string slewMode = ReadValue.ReadString(SelectedDevice, SlewModeCommand);
                        // Every option is flagged before the assignment, so the newly selected
                        // object also carries the flag, and a re-entrant call to this method stops
                        // at the check above.
                        SelectedDevice.Module.Pons.SlewModes.ForEach(X => X.IsJustRead = true);
                        // Unlike the operating-mode lookup, this match is exact apart from case:
                        // the reply must equal an enum member name.
                        SelectedDevice.Module.Pons.SlewMode = SelectedDevice.Module.Pons.SlewModes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == slewMode.ToLowerInvariant());
                        SelectedDevice.Module.Pons.SlewModes.ForEach(X => X.IsJustRead = false);

                        // Branches on the current slew type, which this method does not change.
                        // The rate and time fields share the same range commands, SlewrateMax and
                        // SlewrateMin.
                        if (SelectedDevice.Module.Pons.SlewType.ModeEnum == SlewTypeEnum.SLEWRATE)
                        {
                            double SlewMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                            double SlewMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                            // The bounds are set before the values, so the value fields already
                            // hold the device's range when the read-back values arrive.
                            SelectedDevice.Module.Pons.FallingSlewRate.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.FallingSlewRate.MinValue = SlewMin;

                            SelectedDevice.Module.Pons.RaisingSlewRate.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.RaisingSlewRate.MinValue = SlewMin;

                            // The reply holds two comma-separated numbers: the first goes to the
                            // rising field and the second to the falling field. For example,
                            // "0.5,1.2" gives 0.5 and 1.2, parsed with InvariantCulture so '.' is
                            // the decimal separator.
                            string slewReadResult = ReadValue.ReadString(SelectedDevice, SlewCommand);

                            // Each value is flagged as read from the device before it is assigned,
                            // the same marker the setpoint handlers use to skip writing back.
                            SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead = true;
                            SelectedDevice.Module.Pons.RaisingSlewRate.Value = Convert.ToDouble(slewReadResult.Split(',')[0], CultureInfo.InvariantCulture);
                            SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead = true;
                            SelectedDevice.Module.Pons.FallingSlewRate.Value = Convert.ToDouble(slewReadResult.Split(',')[1], CultureInfo.InvariantCulture);
                        }
                        else if (SelectedDevice.Module.Pons.SlewType.ModeEnum == SlewTypeEnum.SLEWTIME)
                        {
                            // The time fields take their bounds from the same range commands as
                            // the rate fields.
                            double SlewMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                            double SlewMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                            SelectedDevice.Module.Pons.FallingSlewTime.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.FallingSlewTime.MinValue = SlewMin;

                            SelectedDevice.Module.Pons.RaisingSlewTime.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.RaisingSlewTime.MinValue = SlewMin;

                            // Same two-field reply as above, with the first field for rising time
                            // and the second for falling time.
                            string slewReadResult = ReadValue.ReadString(SelectedDevice, SlewCommand);

                            SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead = true;
                            SelectedDevice.Module.Pons.RaisingSlewTime.Value = Convert.ToDouble(slewReadResult.Split(',')[0], CultureInfo.InvariantCulture);
                            SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead = true;
                            SelectedDevice.Module.Pons.FallingSlewTime.Value = Convert.ToDouble(slewReadResult.Split(',')[1], CultureInfo.InvariantCulture);
                        }
                    }
                }
                // Clearing the flag here lets the next user selection write again, including after
                // a call that skipped the write.
                SelectedDevice.Module.Pons.SlewMode.IsJustRead = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Mirror of OnSlewModeChanged for the slew type: it writes the selected type, reads it
        /// back, then reloads the range and the rising/falling values for the type the device
        /// reported. The type chooses which pair of fields, rate or time, gets refreshed, and any
        /// exception is discarded.
        /// </summary>
        public void OnSlewTypeChanged()
        {
            try
            {
                if (SelectedDevice.Module.Pons.SlewType.IsJustRead == false)
                {
                    if (SelectedDevice.Module.Pons.SlewType.Name != null)
                    {
                        if (SelectedDevice.IsDemoDevice == true)
                        {
                            // Demo devices get the name and real devices the integer value, as in
                            // the slew mode handler.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(Slewtypecommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.SlewType.ModeEnum);
                        }
                        else
                        {

                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(Slewtypecommand, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (int)Enum.Parse(typeof(SlewTypeEnum), SelectedDevice.Module.Pons.SlewType.ModeEnum.ToString()));
                        }
                        string slewType = ReadValue.ReadString(SelectedDevice, Slewtypecommand);
                        // Flags all type options before the reassignment, so a re-entrant call
                        // stops at the IsJustRead check.
                        SelectedDevice.Module.Pons.SlewTypes.ForEach(x => x.IsJustRead = true);
                        SelectedDevice.Module.Pons.SlewType = SelectedDevice.Module.Pons.SlewTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == slewType.ToLowerInvariant());
                        SelectedDevice.Module.Pons.SlewTypes.ForEach(x => x.IsJustRead = false);

                        // This branch uses the type just read back, so the refreshed fields follow
                        // the device, not the user's choice if the device kept a different type.
                        if (SelectedDevice.Module.Pons.SlewType.ModeEnum == SlewTypeEnum.SLEWRATE)
                        {
                            double SlewMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                            double SlewMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                            SelectedDevice.Module.Pons.FallingSlewRate.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.FallingSlewRate.MinValue = SlewMin;

                            SelectedDevice.Module.Pons.RaisingSlewRate.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.RaisingSlewRate.MinValue = SlewMin;

                            // The first field is rising and the second falling, both parsed with
                            // InvariantCulture.
                            string slewReadResult = ReadValue.ReadString(SelectedDevice, SlewCommand);

                            SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead = true;
                            SelectedDevice.Module.Pons.RaisingSlewRate.Value = Convert.ToDouble(slewReadResult.Split(',')[0], CultureInfo.InvariantCulture);
                            SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead = true;
                            SelectedDevice.Module.Pons.FallingSlewRate.Value = Convert.ToDouble(slewReadResult.Split(',')[1], CultureInfo.InvariantCulture);
                        }
                        else if (SelectedDevice.Module.Pons.SlewType.ModeEnum == SlewTypeEnum.SLEWTIME)
                        {
                            double SlewMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                            double SlewMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                            SelectedDevice.Module.Pons.FallingSlewTime.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.FallingSlewTime.MinValue = SlewMin;

                            SelectedDevice.Module.Pons.RaisingSlewTime.MaxValue = SlewMax;
                            SelectedDevice.Module.Pons.RaisingSlewTime.MinValue = SlewMin;

                            string slewReadResult = ReadValue.ReadString(SelectedDevice, SlewCommand);

                            SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead = true;
                            SelectedDevice.Module.Pons.RaisingSlewTime.Value = Convert.ToDouble(slewReadResult.Split(',')[0], CultureInfo.InvariantCulture);
                            SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead = true;
                            SelectedDevice.Module.Pons.FallingSlewTime.Value = Convert.ToDouble(slewReadResult.Split(',')[1], CultureInfo.InvariantCulture);
                        }
                    }
                }
                // Reset so the next type selection is written to the device.
                SelectedDevice.Module.Pons.SlewType.IsJustRead = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Loads the slew settings from the device without writing anything. It reads the slew mode
        /// when the module's options allow it, then the slew type, and then the range and
        /// rising/falling pair for that type. There is no exception handling, so a failed read or
        /// parse reaches the caller.
        /// </summary>
        private void getSlewData()
        {
            #region SlewMode
            // Modules without the slew-mode option keep whatever SlewMode the model already holds.
            if (SelectedDevice.Module.MiBEAMOptionParams.SlewMode_Applicable == true)
            {
                string slewMode = ReadValue.ReadString(SelectedDevice, SlewModeCommand);
                // Flags the current selection and every option before SlewMode is replaced. If
                // OnSlewModeChanged runs for this assignment, it finds the flag set and sends
                // nothing back; the flags on all options are cleared right after.
                SelectedDevice.Module.Pons.SlewMode.IsJustRead = true;
                SelectedDevice.Module.Pons.SlewModes.ForEach(X => X.IsJustRead = true);
                SelectedDevice.Module.Pons.SlewMode = SelectedDevice.Module.Pons.SlewModes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == slewMode.ToLowerInvariant());
                SelectedDevice.Module.Pons.SlewModes.ForEach(X => X.IsJustRead = false);
            }
            #endregion \SlewMode

            #region SlewType
            // The slew type is read on every call, whatever the module's options.
            string slewType = ReadValue.ReadString(SelectedDevice, Slewtypecommand);
            // Same guard as for the slew mode, so OnSlewTypeChanged does not write the loaded type
            // back to the device.
            SelectedDevice.Module.Pons.SlewType.IsJustRead = true;
            SelectedDevice.Module.Pons.SlewTypes.ForEach(X => X.IsJustRead = true);
            SelectedDevice.Module.Pons.SlewType = SelectedDevice.Module.Pons.SlewTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant() == slewType.ToLowerInvariant());
            SelectedDevice.Module.Pons.SlewTypes.ForEach(X => X.IsJustRead = false);
            #endregion \SlewType

            // Only the field pair that matches the type read back is updated, and the other pair
            // keeps its old bounds and values.
            if (SelectedDevice.Module.Pons.SlewType.ModeEnum == SlewTypeEnum.SLEWRATE)
            {
                double SlewMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                double SlewMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                SelectedDevice.Module.Pons.FallingSlewRate.MaxValue = SlewMax;
                SelectedDevice.Module.Pons.FallingSlewRate.MinValue = SlewMin;
                SelectedDevice.Module.Pons.RaisingSlewRate.MaxValue = SlewMax;
                SelectedDevice.Module.Pons.RaisingSlewRate.MinValue = SlewMin;

                // The reply is "rising,falling": index 0 goes to the rising rate and index 1 to
                // the falling rate.
                string slewReadResult = ReadValue.ReadString(SelectedDevice, SlewCommand);

                SelectedDevice.Module.Pons.RaisingSlewRate.IsJustRead = true;
                SelectedDevice.Module.Pons.RaisingSlewRate.Value = Convert.ToDouble(slewReadResult.Split(',')[0], CultureInfo.InvariantCulture);
                SelectedDevice.Module.Pons.FallingSlewRate.IsJustRead = true;
                SelectedDevice.Module.Pons.FallingSlewRate.Value = Convert.ToDouble(slewReadResult.Split(',')[1], CultureInfo.InvariantCulture);
            }
            else if (SelectedDevice.Module.Pons.SlewType.ModeEnum == SlewTypeEnum.SLEWTIME)
            {
                double SlewMax = ReadValue.ReadDouble(SelectedDevice, SlewrateMax);
                double SlewMin = ReadValue.ReadDouble(SelectedDevice, SlewrateMin);
                SelectedDevice.Module.Pons.FallingSlewTime.MaxValue = SlewMax;
                SelectedDevice.Module.Pons.FallingSlewTime.MinValue = SlewMin;
                SelectedDevice.Module.Pons.RaisingSlewTime.MaxValue = SlewMax;
                SelectedDevice.Module.Pons.RaisingSlewTime.MinValue = SlewMin;

                // Same two-field parsing for the time pair, with the first field for rising time
                // and the second for falling time.
                string slewReadResult = ReadValue.ReadString(SelectedDevice, SlewCommand);

                SelectedDevice.Module.Pons.RaisingSlewTime.IsJustRead = true;
                SelectedDevice.Module.Pons.RaisingSlewTime.Value = Convert.ToDouble(slewReadResult.Split(',')[0], CultureInfo.InvariantCulture);
                SelectedDevice.Module.Pons.FallingSlewTime.IsJustRead = true;
                SelectedDevice.Module.Pons.FallingSlewTime.Value = Convert.ToDouble(slewReadResult.Split(',')[1], CultureInfo.InvariantCulture);
            }

        }
        #endregion
    }
}

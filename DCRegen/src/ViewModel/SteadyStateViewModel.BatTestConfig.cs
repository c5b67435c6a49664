/*
 * Pushes battery-test settings edited in the UI to the selected instrument and pulls device values
 * back into the shared BatteryTestDeviceModel. Each setting handler reacts to a Value change by
 * sending a set command. It then queries the device and assigns the reply to the same property.
 * The per-setting IsJustRead flag tells the re-entered handler that this assignment came from the
 * device, so it is not written again. The stop-time handler runs the same cycle on separate hours,
 * minutes and seconds fields. The read and profile-load routines run on a worker task, bracket
 * their work with loading messages, and raise alerts through the UI dispatcher.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication.Logging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Battery Test Discharge Current
        
        /// <summary>
        /// Keeps the device's discharge current in step with the model. The edited value is
        /// written, then the device reply replaces it, so the model shows what the device reports
        /// rather than what was typed. If assigning the reply raises Value again, the nested call
        /// sees IsJustRead set, skips the write and only clears the flag.
        /// </summary>
        private void BatteryTestDischargeCurr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            // Any other property name is ignored, so only a change to Value reaches the device.
            if (e.PropertyName == "Value")
            {
                // False means the change came from the UI. True means it is the device reply
                // assigned below, which must not be sent back.
                if (!SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead)
                {
                    try
                    {
                        // The command is the set form of the discharge-current command for this
                        // device and chassis, then a space, then the value in invariant culture.
                        // That way 2.5 goes out as "2.5" even where the local decimal separator is
                        // a comma.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryDischarCurr,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value.ToString(CultureInfo.InvariantCulture));
                        // Set before the reply is assigned, so the notification raised by the next
                        // line counts as a device read and does not trigger a second write.
                        this.SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead = true;
                        // ReadValue queries the same command and parses a double; whatever the
                        // device reports replaces the typed value.
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurr);
                    }
                    catch (Exception ex)
                    {

                        // A failed write or read is only logged. The model keeps whichever value
                        // it last held, and the flag is still cleared below.
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Discharge Current Property Changed - " + ex.Message);
                    }
                }
                // Cleared on every path, including after an exception or when the nested
                // notification never fires, so the next UI edit is written again.
                this.SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.IsJustRead = false;


            }

        }

        #endregion

        #region Battery Test Initial Capacity
        /// <summary>
        /// Runs the same write-then-read-back cycle as the discharge-current handler, here for the
        /// initial capacity. The profile-load routine also assigns this value with IsJustRead set,
        /// and that assignment passes through here without a write.
        /// </summary>
        private void BatteryTestInitialCapacity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryInitialCapacity,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value.ToString(CultureInfo.InvariantCulture));
                        this.SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryInitialCapacity);
                    }
                    catch (Exception ex)
                    {

                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Discharge Current Property Changed - " + ex.Message);
                    }
                }

                this.SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = false;


            }

        }
        #endregion

        #region Battery Test Term Curr
        /// <summary>
        /// Runs the same cycle for the termination current; a profile load sets its range to 0 up
        /// to the charge current limit.
        /// </summary>
        private void BatteryTestTermCurr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTermCurr,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value.ToString(CultureInfo.InvariantCulture));
                        this.SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryTermCurr);
                    }
                    catch (Exception ex)
                    {

                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Termination Current Property Changed - " + ex.Message);
                    }
                }

                this.SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.IsJustRead = false;


            }
        }
        #endregion

        #region Battery Test Stop Charge Voltage
        /// <summary>
        /// Runs the same cycle for the charge stop voltage, whose bounds come from the device's
        /// battery voltage minimum and maximum after a profile load.
        /// </summary>
        private void BatteryTestStopChargeVoltage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryChargeStopVolt,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        this.SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeStopVolt);
                    }
                    catch (Exception ex)
                    {

                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Stop Voltage Property Changed - " + ex.Message);
                    }

                }


                this.SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.IsJustRead = false;


            }

        }
        #endregion

        #region Battery Test Stop Discharge Voltage
        /// <summary>
        /// Runs the same cycle for the discharge stop voltage, bounded like the charge stop
        /// voltage.
        /// </summary>
        private void BatteryTestStopDischargeVoltage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryDisChargeStopVolt,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        this.SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDisChargeStopVolt);
                    }
                    catch (Exception ex)
                    {

                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Stop Voltage Property Changed - " + ex.Message);
                    }

                }


                this.SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.IsJustRead = false;


            }

        }
        #endregion

        #region Battery Test Stop Charge Capacity
        /// <summary>
        /// Runs the same cycle for the charge stop capacity, bounded from 0 to the capacity limit
        /// after a profile load.
        /// </summary>
        private void BatteryTestStopChargeCapacity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryChargeStopCap,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value.ToString(CultureInfo.InvariantCulture));
                        this.SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeStopCap);
                    }
                    catch (Exception ex)
                    {

                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Stop Capacity Property Changed - " + ex.Message);
                    }

                }


                this.SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.IsJustRead = false;


            }

        }
        #endregion

        #region Battery Test Stop Discharge Capacity
        /// <summary>
        /// Runs the same cycle for the discharge stop capacity; it shares the capacity-limit bound
        /// with the charge stop capacity.
        /// </summary>
        private void BatteryTestStopDischargeCapacity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryDischargeStopCap,
                          SelectedDevice.DeviceParam,
                          SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.Value.ToString(CultureInfo.InvariantCulture));
                        this.SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischargeStopCap);
                    }
                    catch (Exception ex)
                    {

                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Stop Capacity Property Changed - " + ex.Message);
                    }

                }


                this.SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.IsJustRead = false;


            }

        }
        #endregion

        #region Battery Test Stop Time
        /// <summary>
        /// Handles the stop time, which the model holds as separate Hours, Minutes and Seconds
        /// while the device takes one count of seconds. A change to any of the three sends the
        /// combined total, reads the device's value back into StopTimeElapsed and splits it into
        /// the three fields again. These branches have no try/catch, unlike the other setting
        /// handlers, so a failed write or read propagates to whatever raised the notification.
        /// </summary>
        private void BatteryTestStopTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            // A Value notification does not reach the device; it only clears the flag.
            if (e.PropertyName == "Value")
            {
               SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = false;
               


            }
            else if (e.PropertyName == "Hours")
            {
                // Skipped when this Hours change is one of the assignments made below from the
                // device reply.
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead)
                {
                    // The TimeSpan constructor carries overflow between fields. For example, 1 h,
                    // 30 min, 15 s gives 5415 seconds, and 0 h, 75 min, 0 s gives 4500.
                    TimeSpan time = new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes,
                           SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds);
                    // Hours, minutes and seconds are integers, so the total is always a whole
                    // number of seconds.
                    var seconds = time.TotalSeconds;
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryStopTime, SelectedDevice.DeviceParam,SelectedDevice.DeviceInfo.ChassisAddress) + " " + seconds.ToString());

                    // The reply, in seconds, becomes the model's stop time rather than the total
                    // that was sent.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryStopTime));

                    // Assigning Hours raises this handler again with Hours. The nested call skips
                    // the write but clears IsJustRead at its end, so the flag is set again before
                    // each of the three assignments.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    // TotalHours is truncated instead of reading Hours, so durations over a day
                    // stay in the hours field. For example, 90000 seconds gives 25 h, 0 min, 0 s,
                    // and 4500 seconds gives 1 h, 15 min, 0 s.
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.TotalHours;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Minutes;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Seconds;
                }

                // Ensures the next user edit of Hours is written even if no nested call cleared
                // the flag.
                SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Minutes")
            {
                // Mirrors the Hours branch. Any field change sends all three combined, so the
                // device always receives the full duration.
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead)
                {
                    TimeSpan time = new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes,
                           SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds);
                    var seconds = time.TotalSeconds;
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + seconds.ToString());
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryStopTime));

                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.TotalHours;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Minutes;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Seconds;
                }


                SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = false;


            }
            else if (e.PropertyName == "Seconds")
            {
                // Mirrors the Hours branch, triggered by an edit to the seconds field.
                if (!SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead)
                {
                    TimeSpan time = new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes,
                           SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds);
                    var seconds = time.TotalSeconds;
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + seconds.ToString());
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryStopTime));

                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.TotalHours;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Minutes;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.StopTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.StopTimeElapsed.Seconds;
                }


                SelectedDevice.Module.BatteryTestDeviceModel.StopTime.IsJustRead = false;

            }

        }
        #endregion

        #region Read Battery Test Configurations voltage
        /// <summary>
        /// Refreshes the battery limits from the device on a thread-pool task: voltage maximum and
        /// minimum, charge and discharge current limits, and the capacity limit. The caller returns
        /// before the reads finish. The loading message sent first and the one sent at the end mark
        /// the busy period for listeners.
        /// </summary>
        private void ReadBatTestConfig()
        {
            // This outer try only covers starting the task; exceptions raised inside it are
            // handled by the inner catch.
            try
            {
                Task.Run(() =>
                {


                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                    // Reads run in order and stop at the first failure. Limits already read keep
                    // their new values, and the rest keep their old ones.
                    try
                    {

                    // Set before each assignment, following the handlers' convention that a
                    // flagged assignment came from the device and is not written back.
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead = true;
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead = true;
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);

                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead = true;
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);

                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead = true;
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);

                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead = true;
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Reading Battery Test Configurations - " + ex.Message);
                    }
                    // Sent whether or not every read completes, so the loading indicator is always cleared.
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });

                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Verbose, ex.Message);
            }
        }
        #endregion

        #region Read Termination current Bool State
        /// <summary>
        /// Writes the termination-current enable state to the device as 1 or 0, then reads the
        /// state back and stores it. Only a reply of exactly 1.0 counts as enabled; 0 or any other
        /// number leaves TermCurrEnable false. There is no exception handling here, so
        /// communication errors reach the caller.
        /// </summary>
        public void getTermCurreEnableDetails()
        {
            if(SelectedDevice.Module.BatteryTestDeviceModel.TermCurrEnable)
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTermCurrState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)+ " " + 1.ToString());

            }
            else
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTermCurrState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 0.ToString());
            }
            // The device reply decides the final state. If the device answers 0 after a 1 was
            // written, the model ends up disabled.
            var readValue   = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryTermCurrState);
            SelectedDevice.Module.BatteryTestDeviceModel.TermCurrEnable = readValue == 1.0;
        }
        #endregion

        #region Load Battery Test Profile

        /// <summary>
        /// Asks the device to load the selected battery profile. When the device reports success,
        /// it sets the edit ranges of the battery settings from the device limits. Runs on a
        /// thread-pool task, and alerts go through the application dispatcher because RadWindow
        /// dialogs need the UI thread.
        /// </summary>
        private void OnLoadBatTestProfile()
        {

           

            try
            {
                Task.Run(() =>
                {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                    try
                    {
                    // Without a selected profile, nothing is sent and the user is told to pick
                    // one.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected)
                    {
                        // Only a failed write leads to the "Data Not saved" alert. A successful
                        // write followed by a not-loaded reply sets the state false with no alert.
                        if (SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigLoad,
                             SelectedDevice.DeviceParam,
                              SelectedDevice.DeviceInfo.ChassisAddress)
                         + " " + 1).IsOperationSuccessful)
                        {
                            // The load state is queried as text because real and demo devices
                            // answer in different forms.
                            var bat = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigLoad);
                            if (SelectedDevice.IsDemoDevice)
                            {
                                // A demo device reports success as "1".
                                BatTestState = (bat.ToLowerInvariant()) == (1.ToString().ToLowerInvariant()) ? true : false;
                            }
                            else
                            {
                                // A real device reports "Loaded". Both sides are lowered, so
                                // "LOADED" or "loaded" also match, and anything else gives false.
                                BatTestState = (bat.ToLowerInvariant()) == ("Loaded".ToLowerInvariant()) ? true : false;
                            }

                            // The result is stored both in BatTestState and on the model,
                            // including when it is false.
                            SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded = BatTestState;
                            if (BatTestState)
                            {
                                // Each bound is a separate device query, so the capacity limit is
                                // read three times and the voltage limits once per voltage
                                // setting.
                                SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.MinValue = 0;
                                SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);

                                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.MinValue = 0;
                                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);


                                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.MinValue = 0;
                                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);


                                // All voltage settings take the device's battery voltage minimum
                                // and maximum as their range.
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.MinValue = 0;
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);


                                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.MinValue = 0;
                                SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);

                                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                                SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                                // Discharge current is bounded above by 0 and below by the
                                // discharge current limit reply, the reverse of the charge
                                // current's 0-to-limit range.
                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);
                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.MaxValue = 0;

                                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                                SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                                // The initial capacity is refreshed from the device after its
                                // range is set; the flag keeps its change handler from writing it
                                // back.
                                SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryInitialCapacity);


                            }

                        }
                        else
                        {
                            // Dispatcher.Invoke runs the alert on the UI thread and waits until
                            // that call returns before the task sends the final loading message.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                RadWindow.Alert(new DialogParameters
                                {
                                    Content = "Data Not saved.!",
                                    Owner = Application.Current.MainWindow,
                                });
                            });
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = $"Battery profile not Selected.!{Environment.NewLine}Select a Battery and load ",
                                Owner = Application.Current.MainWindow
                            });
                        });
                    }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the writes or reads, including a range query, is
                        // logged and reported with a generic alert. Ranges set before the failure
                        // stay set.
                        Logger.Log(Logger.LogSeverity.Error, "Error While Loading Battery Test Profile - " + ex.Message);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = "Battery profile not loaded.!",
                                Owner = Application.Current.MainWindow
                            });
                        });
                    }
                    // Sent on every path, including the failure alerts.
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Verbose, ex.Message);
            }
        }

        #endregion

        #region ON Battery Test Configuration View
        /// <summary>
        /// Holds the open configuration window; null means none is open.
        /// </summary>
        private DCRegen.Views.BatTestConfigParamsView BatTestConfigParamsDialog { get; set; }

        /// <summary>
        /// Shows at most one configuration window. When the property is null, a new window is
        /// created bound to the current SelectedDevice; otherwise the existing window is shown
        /// again. An open window keeps the device it was created with, even if SelectedDevice
        /// changes.
        /// </summary>
        private void OnViewBatTestCongigData()
        {
            if (BatTestConfigParamsDialog == null)
            {
                this.BatTestConfigParamsDialog = new DCRegen.Views.BatTestConfigParamsView(SelectedDevice);
                this.BatTestConfigParamsDialog.Title = "Battery Test Config View";
                // Subscribed once at creation; the handler clears the property so the next call
                // builds a new window instead of reusing a closed one.
                this.BatTestConfigParamsDialog.Closed += this.BatTestConfigParamsDialog_Closed;
                this.BatTestConfigParamsDialog.ResizeMode = ResizeMode.CanResize;
                this.BatTestConfigParamsDialog.Show();
            }
            else
            {
                this.BatTestConfigParamsDialog.Show();
            }
        }
        /// <summary>
        /// Clearing the reference lets OnViewBatTestCongigData create a fresh window after a close,
        /// since a closed WPF window cannot be shown again.
        /// </summary>
        private void BatTestConfigParamsDialog_Closed(object sender, EventArgs e)
        {
            this.BatTestConfigParamsDialog = null;
        }
        #endregion
    }
}

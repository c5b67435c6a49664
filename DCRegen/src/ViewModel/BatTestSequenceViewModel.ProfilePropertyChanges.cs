/*
 * Keeps the battery-test profile and sequence settings shown in the view model in step with the
 * instrument. Each handler reacts to a property change by sending the new value as a SCPI set
 * command, querying the device again and showing the device's answer. Each settings object has an
 * IsJustRead flag that marks assignments coming from a read-back, so the change notifications they
 * raise are not sent to the device again. Profile and sequence selection run on a background task,
 * bracketed by loading messages, and refresh the dependent limits and points only when the
 * device's answer matches a catalog entry. Stop times travel to the device as total seconds and
 * come back split into hours, minutes and seconds.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {
        /// <summary>
        /// Handles change notifications from the charge stop-time object. An edit to any one part
        /// sends the whole time in seconds, reads the device's value back and shows it again split
        /// into parts. IsJustRead separates the user's edits from the assignments made while
        /// showing the read-back. Property names other than Value, Hours, Minutes and Seconds are
        /// ignored.
        /// </summary>
        public void ChargeProfLimitTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A Value notification carries no part to send, so it only clears the flag; the next
            // edit to a part is then treated as coming from the user.
            if (e.PropertyName == "Value")
            {
                bool re = SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead;
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Hours")
            {
                // Skipped while IsJustRead is set, so a part assigned from a read-back is not sent
                // back to the device.
                if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead))
                {                 
                        // The TimeSpan constructor carries overflow between units. Hours 1,
                        // minutes 75 and seconds 0 give 8100 seconds, which the read-back would
                        // show as 2 h 15 min 0 s if the device keeps the value.
                        double value = (new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes, SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds).TotalSeconds);
                        // The total in seconds follows the set command after one space. What ends
                        // up on screen is the device's stored value, not this local total.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());

                        // The device may clamp or round the value, so the displayed parts are
                        // rebuilt from what it reports; whole hours are counted across days, so a
                        // read-back of 90000 s shows as 25 hours.
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopTime));
                        var re = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed;
                        // The flag is raised again before each part is assigned. If an assignment
                        // notifies this handler, that nested call clears the flag at its end.
                        // Without raising it again, the next assignment would be sent to the
                        // device as a new edit.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        // Hours takes the truncated TotalHours rather than the Hours component. A
                        // read-back of 5400 s gives TotalHours 1.5, which truncates to 1, with
                        // Minutes 30 and Seconds 0.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.TotalHours;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Minutes;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Seconds;
                        // Cleared once all three parts hold the device's value.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
                }
                // Cleared on every path through this branch, including the skipped one, so a
                // read-back leaves the handler ready for the next user edit.
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Minutes")
            {
                // A minutes edit goes through the same steps as an hours edit: combine, send, read
                // back and split.
                if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead))
                {
                    
                        // With hours 0, minutes 2 and seconds 30 the value sent is 150.
                        double value = (new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes, SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds).TotalSeconds);
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());

                        // The read-back replaces the local total, so any difference in what the
                        // device stored shows up in all three displayed parts.
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopTime));
                        var re = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed;
                        // Hours is assigned first. Each later part assignment gets its own raise
                        // of the flag, because a notified nested call clears it.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.TotalHours;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Minutes;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Seconds;
                }
                // Also clears the flag left set after the Seconds assignment, since this branch
                // does not clear it inside its block.
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Seconds")
            {
                // A seconds edit uses the same sequence. Seconds above 59 are carried into minutes
                // by the TimeSpan constructor.
                if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead))
                {
                   
                        // Hours 0, minutes 0 and seconds 90 send 90, which comes back as 0 h 1 min
                        // 30 s if the device keeps it.
                        double value = (new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes, SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds).TotalSeconds);
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());

                        // The device's stored stop time becomes the source for all three displayed
                        // parts.
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopTime));
                        var re = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.TotalHours;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Minutes;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Seconds;

                }
                // Leaves the flag down after a seconds notification, whether it came from the user
                // or from the read-back above.
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
            }
        }
        /// <summary>
        /// Reacts to a new discharge profile name. It sends the selection and reads back which
        /// profile the device reports. When that matches a catalog entry, it refreshes the
        /// discharge voltage and capacity limits, the stop time and the profile's points. The
        /// device exchange runs on a thread-pool task, so the handler returns before any of it
        /// finishes.
        /// </summary>
        public void SelectedDischargeProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                try
                {
                    // A name assigned from a read-back has IsJustRead set and is not sent again.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead))
                    {
                        // The writes and queries run off the calling thread. IsLoadingMessageItem
                        // messages bracket the work, and the finally turns the loading state off
                        // again after success or failure.
                        Task.Run(() =>
                        {
                            try
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                                // The demo device gets the name as it stands. A real device gets
                                // it trimmed and wrapped in double quotes as a string parameter.
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name);
                                }
                                else
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name.Trim() + "\"");
                                }
                           
                                // Marks the profile object as device-sourced while the selection
                                // is queried; the flag is raised again just before the name is
                                // assigned below.
                                SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = true;

                                // The device's current selection is queried rather than relying on
                                // the name that was sent.
                                var selectedBatteryMode = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileSelect);

                                // Only the reply is trimmed, and both sides are lowercased with
                                // the invariant culture. A reply of " Fast " matches catalog entry
                                // "FAST"; a name absent from the catalog yields null.
                                var matchedProfile = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.FirstOrDefault(x => x.ToLowerInvariant() == selectedBatteryMode.Trim().ToLowerInvariant());

                                if (matchedProfile != null)
                                {
                                    // Assigning the catalog's spelling raises a Name change. With
                                    // the flag set, that change is not sent back to the device.
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name = matchedProfile;
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = false;
                                
                                    // The confirmed name is kept in dischargeProfileSelected, and
                                    // the profile is marked as selected.
                                    dischargeProfileSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name;
                                    IsSeqProfileSelected = true;
                                    // Both flags are raised before the read-back values are assigned.
                                    // This stops the voltage and capacity handlers from writing the
                                    // device's own values straight back to it. A value equal to the one
                                    // shown raises no change, so both flags are cleared after the reads.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead = true;

                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeVoltageLimit);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopCapacity);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead = false;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead = false;

                                    // The stop time comes back in seconds and is stored as a
                                    // TimeSpan before it is split for display.
                                    var dischargeProfileStopTime = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopTime);
                                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed = TimeSpan.FromSeconds(dischargeProfileStopTime);

                                    // Each part assignment is preceded by raising the flag,
                                    // because a notified stop-time handler clears it after each
                                    // part. A read-back of 7325 s shows as 2 h 2 min 5 s.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.TotalHours;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Minutes;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Seconds;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;
                                    // The profile's points are loaded only after its limits, still
                                    // on the background task.
                                    LoadDischarProfileDataPoints();
                                }
                                else
                                {
                                    // With no catalog match the profile counts as unselected, and
                                    // no limits or points are read.
                                    IsSeqProfileSelected = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception thrown in the task body is logged with its message
                                // and not rethrown, so the finally still sends the end-of-loading
                                // message.
                                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Selected Profile Property Changed - " + ex.Message);
                            }
                            finally
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Only failures while reading the flag or queuing the task reach this catch;
                    // errors from the task are handled inside it.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Selected Profile Property Changed - " + ex.Message);
                }
                // Runs right after the task is queued, without waiting for it, so the flag is
                // cleared on the calling thread whether or not the background work has started.
                SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = false;

            }
        }

        /// <summary>
        /// Charge counterpart of SelectedDischargeProfile_PropertyChanged: the chosen name is sent
        /// and read back, and the profile's voltage, termination current, capacity and time limits
        /// and its points are refreshed from the device.
        /// </summary>
        public void SelectedChargeProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                try
                {
                    // A name assigned from a read-back skips the whole device exchange.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead))
                    {
                        Task.Run(() =>
                        {
                            try
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                                // As for discharge, the demo device takes the raw name, while a
                                // real device takes it trimmed and quoted.
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name);
                                }
                                else
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name.Trim() + "\"");
                                }

                                // Unlike the discharge handler, this one does not raise the flag
                                // before the query; it raises it only around the name assignment
                                // below.
                                var selectedBatteryMode = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileSelect);

                                // The reply is trimmed and compared without regard to case against
                                // ChargeProfileCatalog; no match gives null.
                                var matchedProfile = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.FirstOrDefault(x => x.ToLowerInvariant() == selectedBatteryMode.Trim().ToLowerInvariant());

                                if (matchedProfile != null)
                                {
                                    // Raised so that assigning the catalog's spelling of the name
                                    // does not send another select command.
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name = matchedProfile;
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = false;

                                    // chargeProfileSelected keeps the confirmed name for later use
                                    // in this view model.
                                    chargeProfileSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name;
                                    IsSeqProfileSelected = true;
                                    // All three limit objects are flagged before any read, so
                                    // their handlers return early and none of the three
                                    // assignments is written back.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead = true;

                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeVoltageLimit);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopCapacity);
                                    // The termination current is read together with the other
                                    // limits, and the three flags are cleared only after all three
                                    // values are set.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeTerminationCurrent);
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead = false;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead = false;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead = false;

                                    // The charge stop time comes back in seconds, just like the
                                    // discharge one.
                                    var chargeProfileStopTime = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopTime);
                                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed = TimeSpan.FromSeconds(chargeProfileStopTime);

                                    // Raised before each part, as in the charge stop-time handler,
                                    // so splitting the read-back does not send three writes.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.TotalHours;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Minutes;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Seconds;
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
                                    // Loads the charge profile's points once its limits are shown.
                                    LoadChargeProfileDataPoints();
                                }
                                else
                                {
                                    // A reply that matches no charge catalog entry leaves the
                                    // profile marked as unselected.
                                    IsSeqProfileSelected = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors from the device exchange are logged, and the finally
                                // still ends the loading state.
                                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Selected Profile Property Changed - " + ex.Message);
                            }
                            finally
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Reached only by failures that happen before the task is queued.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Selected Profile Property Changed - " + ex.Message);
                }
                // Cleared without waiting for the task, so the next user edit of the name is sent.
                SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = false;
            }
        }

        /// <summary>
        /// Handles a change of the selected test sequence name: the name is sent and read back
        /// and, when the device confirms it, the sequence's steps and their data are read again.
        /// </summary>
        public void SelectedSequence_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                try
                {
                    // Skips the device exchange when the name came from a read-back.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead))
                    {
                        // Runs on a background task between the two loading messages. The finally
                        // ends the loading state whether the reads succeed or throw.
                        Task.Run(() =>
                        {
                            try
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                                // The demo device takes the sequence name unchanged, while a real
                                // device takes it trimmed and quoted.
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name);
                                }
                                else
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name.Trim() + "\"");
                                }

                                // Queries which sequence the device now reports as selected.
                                string res = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqSelect);

                                // Raising the flag keeps the assignment below from sending another
                                // select command.
                                SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                                // Surrounding quotes are stripped from both sides before a
                                // case-insensitive comparison. A reply of "\"cycle1\"" matches
                                // catalog entry "CYCLE1"; no match sets Name to null.
                                SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.FirstOrDefault(x => string.Equals(x.Trim('"'), res.Trim().Trim('"'), StringComparison.OrdinalIgnoreCase));
                                SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;

                                // A null name means the device's answer matched no catalog entry.
                                if (SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name != null)
                                {
                                    // testSequenceSelected keeps the confirmed name, and the view
                                    // is marked as having a sequence.
                                    IsSequenceSelected = true;
                                    testSequenceSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name;
                                    // Cleared first, so the steps read below replace the previous
                                    // sequence's data instead of adding to it.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection.Clear();
                                    sequenceProile_Loaded();
                                    // Makes one query per entry in TestSequenceTableParams, with
                                    // the index appended to the step-data command. With three
                                    // entries, indices 0, 1 and 2 are read in order.
                                    for (int i = 0; i < SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count(); i++)
                                    {
                                        var tmp = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.BatTestSeqStepData, i.ToString());
                                        // Waits 3 ms between consecutive step queries.
                                        Thread.Sleep(3);
                                        // Each reply is passed to getstepdata before the next
                                        // index is queried.
                                        getstepdata(tmp);
                                    }
                                }
                                else
                                {
                                    // A reply that matches no sequence leaves the view marked as
                                    // having none selected.
                                    IsSequenceSelected = false;
                                }
                            }
                            finally
                            {
                                // Ends the loading state on every path through the task.
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Catches only failures that happen before the task is queued.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Selected Sequence Property Changed - " + ex.Message);
                }
                // Cleared on the calling thread right after the task is queued.
                SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
            }
        }

        #region ChargeProfilePropertyChange
        /// <summary>
        /// Writes an edited charge stop voltage to the device and shows the value it accepted.
        /// </summary>
        private void ChargeProfVoltLimit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Value changes are sent; other notifications from this object are ignored.
            if (e.PropertyName == "Value")
            {
                try
                {
                    // A value assigned from a read-back is not sent again.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead))
                    {
                        // InvariantCulture keeps a decimal point in the command, so 4.2 is sent as
                        // "4.2" even where the UI culture writes "4,2".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeVoltageLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before assigning the device's value, so the notification that
                        // assignment may raise is not written again.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead = true;
                        // The device's stored value replaces the typed one, so any adjustment made
                        // by the device shows in the UI.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeVoltageLimit);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write or read is logged, and the value the user typed stays on
                    // screen.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Charge Profile Stop Voltage Property Changed - " + ex.Message);
                }
                // Cleared after every Value notification, whether or not it led to a write.
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write-then-read-back pattern, applied to the charge termination current.
        /// </summary>
        private void ChargeProfTermCurrent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    // Edits caused by a read-back skip the write.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead))
                    {
                        // Formatted with the invariant culture, so 0.05 goes out as "0.05".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeTerminationCurrent, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised so the read-back assignment below is not sent to the device
                        // again.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead = true;
                        // The device's answer becomes the displayed termination current.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeTerminationCurrent);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with the handler's own message prefix.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Charge Profile Termination Current Property Changed - " + ex.Message);
                }
                // Cleared after every Value notification so the next user edit is sent.
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write-then-read-back pattern, applied to the charge stop capacity.
        /// </summary>
        public void ChargeProfLimitCapacity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    // Skips values that were assigned from the device.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead))
                    {
                        // The capacity is sent with the invariant culture, like the other limits.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeStopCapacity, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.Value.ToString(CultureInfo.InvariantCulture));
                        // The flag covers the read-back assignment so it is not written again.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopCapacity);
                    }
                }
                catch (Exception ex)
                {
                    // A failure leaves the last displayed capacity in place and is only logged.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Charge Profile Limit Capacity Property Changed - " + ex.Message);
                }
                // Cleared on every Value notification, including the one raised by the read-back.
                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead = false;
            }
        }

        /// <summary>
        /// Sends the charge profile's termination-current enable state as 1 or 0, then sets the
        /// flag from the device's answer.
        /// </summary>
        public void getTermCurreEnableDetails()
        {
            // The boolean flag becomes the command's 1 or 0 argument.
            if (SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurrEnabled)
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeTerminationCurrentEnabled, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
            }
            else
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeTerminationCurrentEnabled, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 0.ToString());
            }
            // Reads back the state the device actually holds.
            var readValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeTerminationCurrentEnabled);
            // Only an exact 1.0 counts as enabled; 0 or any other number sets the flag to false.
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurrEnabled = readValue == 1.0;
        }

        /// <summary>
        /// Writes the charge profile's charge type and selects the entry the device reads back.
        /// The demo device takes the enum name, the real device the numeric enum value.
        /// </summary>
        public void onBatteryChargeTypeChanged()
        {
            // Skipped when the current charge type object was set from a read-back.
            if (!SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeType.IsJustRead)
            {
                try
                {
                    // The demo device is sent the enum name, and a real device the enum's integer
                    // value.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeType.ModeEnum.ToString());
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeType.ModeEnum).ToString());
                    }

                    var resValue = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileChargeType);
                    // The demo device answers with the enum name, the real device with
                    // "<number> - <label>".
                    string result = SelectedDevice.IsDemoDevice ? resValue : resValue.Split("-")[0].Trim();
                    // CC is the fallback. A real reply of "1 - CC/CV" splits to "1" and selects
                    // CCCV. Any answer other than "1", "CCCV" or "CC/CV" (ignoring case) selects
                    // CC.
                    BatteryTestChargeTypeEnum chargeType = BatteryTestChargeTypeEnum.CC;
                    if (result == "1" || result.ToUpper() == BatteryTestChargeTypeEnum.CCCV.ToString() || result.ToUpper() == "CC/CV")
                    {
                        chargeType = BatteryTestChargeTypeEnum.CCCV;
                    }

                    // Every mode in the list gets the flag. Whichever one is picked becomes
                    // BatCharProfChargeType, and its flag is what the check at the top tests on
                    // the next call.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeTypeModes.ForEach(x => x.IsJustRead = true);
                    // FirstOrDefault gives null if no listed mode has the parsed enum value.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeType = SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeTypeModes.FirstOrDefault(x => x.ModeEnum == chargeType);
                    // Cleared on all modes once the selection is set, so the next user choice is
                    // written.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfChargeTypeModes.ForEach(x => x.IsJustRead = false);
                }
                catch (Exception ex)
                {
                    // Failures here are logged as warnings, not errors.
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Warning, "Error While Charge Profile Charge Type Changed - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the profile type chosen on the Configuration tab (0 charge, 1 discharge) and
        /// reloads that type's profiles. A change made by a read-back is not written.
        /// </summary>
        public void onBatteryModeTypeChanged()
        {
            // A mode assigned from a read-back is neither sent nor reloaded.
            if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead)
            {
                // The numeric type is sent on the calling thread before the background reload is
                // queued.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.ModeEnum).ToString());

                // getBatteryModeData runs on a background task between the loading messages, and
                // the finally ends the loading state even if it throws.
                Task.Run(() =>
                {
                    try
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                        getBatteryModeData();
                    }
                    finally
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            }
        }
        #endregion

        #region DischargeProfilePropertyChange
        /// <summary>
        /// Sends an edited discharge stop voltage and shows the value the device reads back, using
        /// the same flag guard as the charge limits.
        /// </summary>
        private void BatDisCharProfVoltLimit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    // A value that came from a read-back is not written.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead))
                    {
                       
                        // The invariant culture keeps a decimal point, so 3.0 is sent as "3".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeVoltageLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back so the assignment's notification does not
                        // trigger another write.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeVoltageLimit);

                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While Discharge Profile Stop Voltage Property Changed - " + ex.Message);
                }
                // Cleared after each Value notification, whether or not a write took place.
                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead = false;
            }
        }
        /// <summary>
        /// Writes an edited discharge stop capacity and replaces it with the value the device
        /// reports.
        /// </summary>
        public void DischargeProfLimitCapacity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    // Read-back assignments skip the write.
                    if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead))
                    {
                        // Sent in invariant format, as with the other profile limits.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeStopCapacity, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.Value.ToString(CultureInfo.InvariantCulture));
                        // The flag covers the read-back assignment on the next line.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopCapacity);

                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.ERROR, "Error While  Discharge Profile Limit Capacity Property Changed - " + ex.Message);
                }
                // Leaves the flag down so the next user edit is sent.
                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead = false;
            }
        }

        /// <summary>
        /// Discharge version of the stop-time handler. An edit to hours, minutes or seconds sends
        /// the total in seconds and redisplays the device's value split into parts, with IsJustRead
        /// keeping those redisplay assignments from being written.
        /// </summary>
        public void DischargeProfLimitTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {                     
            // A Value notification only clears the flag.
            if (e.PropertyName == "Value")
            {
                bool re = SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead;               
                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Hours")
            {
              

                // Parts assigned from a read-back are not sent.
                if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead))
                {
                    // Hours 2, minutes 0 and seconds 0 give 7200 seconds to send.
                    double value = (new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes, SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds).TotalSeconds);
                    // The total goes to the discharge stop-time command after a single space.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());

                    // The device's stored value, not the local total, drives the display.
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopTime));
                    var re = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed;
                    // Raised before each part, because a notified nested call clears the flag at
                    // the end of its branch.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    // Truncated TotalHours keeps times longer than a day: 100800 s shows as 28 h.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.TotalHours;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Minutes;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Seconds;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;                                       
                }
                // Cleared whether or not this notification led to a write.
                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Minutes")
            {
                // A minutes edit repeats the send, read-back and split steps.
                if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead))
                {
                    // Minutes over 59 carry into hours: hours 0, minutes 90 and seconds 0 send
                    // 5400.
                    double value = (new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes, SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds).TotalSeconds);
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());

                    // The read-back is stored before any part is reassigned.
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopTime));
                    var re = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed;
                    // Raised before each of the three part assignments that follow.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.TotalHours;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Minutes;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Seconds;
                }

                // Also clears the flag left up after the Seconds assignment in this branch.
                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;
            }
            else if (e.PropertyName == "Seconds")
            {                
                // A seconds edit follows the same steps as hours and minutes.
                if (!(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead))
                {
                    // Hours 0, minutes 1 and seconds 15 send 75.
                    double value = (new TimeSpan(SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours, SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes, SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds).TotalSeconds);
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeStopTime, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());

                    // The discharge stop time reported by the device replaces the local total.
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed = TimeSpan.FromSeconds(ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopTime));
                    var re = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed;
                    // Keeps the part assignments below from writing back to the device.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.TotalHours;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Minutes;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Seconds;                                                        
                }
                // Ensures the flag is down after a seconds notification from either source.
                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;
            }
        }
        #endregion
    }
}

/*
 * Pushes the charge or discharge profile edited in the battery test view to the selected device,
 * and deletes one or all stored profiles from it. The transfer runs on a worker task: it sends a
 * loading message through WeakReferenceMessenger, then validates the active mode's point
 * collection (voltage order, plus voltage and current ranges against the module rating). It then
 * writes the point count, the voltage list, the current list and a save command, in that order,
 * and reloads the points on the UI thread. Every path out of the task, failures included, sends a
 * matching not-loading message. Deletion writes a delete command, then rebuilds that mode's
 * catalog from the device's reply, or edits it locally for a demo device.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DeviceCommunication.Logging;
using Telerik.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {
        #region Command Methods

        /// <summary>
        /// Command handler for the profile transfer. All device I/O runs on a thread-pool task, so
        /// the method returns at once. UI work is marshalled back through the application
        /// dispatcher.
        /// </summary>
        private void OnProfileTransferToDeviceCommand()
        {
            // This try only covers starting the task. Exceptions thrown inside the task are caught
            // by the inner handler, not here.
            try
            {
                // The loading message goes out before any validation. Every exit from the lambda
                // must send the matching IsLoading = false message, or other modules stay blocked:
                // the early returns, the end of the mode branches and the catch all do.
                Task.Run(() =>
                {
                // this will ensure that only 1 modules can write data to the device
                // other modules cannot write data as long as thsi function is in progress
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                    // Wraps all the work inside the task so that any exception is logged and the
                    // loading lock is still released.
                    try
                    {
                    #region Charge
                    // The mode is matched by name, ignoring case. If the name is neither charge
                    // nor discharge, neither branch runs, nothing is written, and control falls
                    // through to the final not-loading message.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
                    {
                        #region ChargeProfileValidation
                        // This builder collects the charge currents despite its name. Both
                        // builders become comma-separated lists sent as command arguments.
                        StringBuilder tempvoltcurrvalue = new StringBuilder();
                        StringBuilder tempvoltvalue = new StringBuilder();
                        int voltindexValue = -1;
                        int currindexValue = -1;
                        string samplevoltValue;
                        string samplecurrValue;
                        // The live collection is kept in user order and compared against a copy
                        // sorted by voltage. Matching at every index means the voltages are
                        // already non-decreasing.
                        var observablevalues = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection;
                        var sortedCollection = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.OrderBy(x => x.ProfileBattteryVoltage).ToList();

                        bool ValueCheck = true;
                        bool VoltLimit = true;
                        bool CurrLimit = true;
                        double subValue = 0.0d;
                        // Single pass that folds three checks into the flags. Once a flag turns
                        // false it stays false. On an empty collection no check runs and all three
                        // stay true.
                        for (int index = 0; index < observablevalues.Count; index++)
                        {
                            // Order check worked through: voltages 1, 3, 2 sort to 1, 2, 3. At
                            // index 1 the difference is 1, so ValueCheck turns false. Equal
                            // neighbours such as 2, 2 leave a difference of 0 and pass.
                            subValue = Convert.ToDouble(observablevalues[index].ProfileBattteryVoltage) - Convert.ToDouble(sortedCollection[index].ProfileBattteryVoltage);
                            ValueCheck &= (subValue == 0.0d);

                            // Voltage must be at least zero and strictly below the module's
                            // voltage rating. Current must be at least zero and strictly below the
                            // current rating.
                            VoltLimit &= ((observablevalues[index].ProfileBattteryVoltage < SelectedDevice.Module.Rating.Volt) && observablevalues[index].ProfileBattteryVoltage >= 0d);
                            CurrLimit &= ((observablevalues[index].ProfileChargeCurrent < SelectedDevice.Module.Rating.Curr) && observablevalues[index].ProfileChargeCurrent >= 0d);
                        }

                        // Second pass that only locates the first offending point for the alert.
                        // It stops at the first voltage or current problem, so at most one of the
                        // two index variables leaves -1.
                        for (int index = 0; index < observablevalues.Count; index++)
                        {
                            if (observablevalues[index].ProfileBattteryVoltage > SelectedDevice.Module.Rating.Volt || observablevalues[index].ProfileBattteryVoltage < 0d)
                            {
                                // A voltage problem at an index is recorded before that same
                                // point's current is checked, so voltage wins when one point
                                // breaks both limits.
                                voltindexValue = index;
                                break;
                            }
                            if (observablevalues[index].ProfileChargeCurrent > SelectedDevice.Module.Rating.Curr || observablevalues[index].ProfileChargeCurrent < 0d)
                            {
                                currindexValue = index;
                                break;
                            }
                        }
                        #endregion
                        // Order is checked first. A point list out of order is reported even when
                        // the ranges are also wrong.
                        if (ValueCheck)
                        {
                            if (VoltLimit && CurrLimit)
                            {
                                #region Transferring ChargeProfile Data Points

                                // Builds the argument strings. Each value is formatted with the
                                // invariant culture so the decimal separator is always a period,
                                // whatever the PC's locale. Example: voltages 3.5 and 4.2 become
                                // "3.5,4.2".
                                foreach (ChargePRofileGraphParams tempvar in SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection)
                                {
                                    samplevoltValue = tempvar.ProfileBattteryVoltage.ToString(CultureInfo.InvariantCulture);
                                    samplecurrValue = tempvar.ProfileChargeCurrent.ToString(CultureInfo.InvariantCulture);
                                    // A comma goes before every value except the first, so the
                                    // list has no leading or trailing separator.
                                    if (tempvoltvalue.Length >= 1)
                                    {
                                        tempvoltvalue.Append("," + samplevoltValue);
                                    }
                                    else
                                    {
                                        tempvoltvalue.Append(samplevoltValue);
                                    }
                                    if (tempvoltcurrvalue.Length >= 1)
                                    {
                                        tempvoltcurrvalue.Append("," + samplecurrValue);
                                    }
                                    else
                                    {
                                        tempvoltcurrvalue.Append(samplecurrValue);
                                    }
                                }

                                // The charge stop settings are checked only after the points pass.
                                // A zero regulated voltage, a zero capacity, or a stop time of 0 h
                                // 0 m 0 s stops the transfer before anything is written to the
                                // device.
                                if (SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.Value == 0d ||
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.Value == 0d ||
                                    (SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours == 0 &&
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes == 0 &&
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds == 0))
                                {
                                    // Dispatcher.Invoke blocks the worker until the alert call has
                                    // run on the UI thread. The dialog is created there because
                                    // WPF windows must be built on their owning thread.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // Displaying values that contains zero
                                        string message = "'Battery Regulated Volt' or 'Stop Time' or\n'Charge To Capacity' value is set to zero";
                                        RadWindow.Alert(new DialogParameters()
                                        {
                                            Content = message,
                                            Owner = System.Windows.Application.Current.MainWindow
                                        });
                                    });
                                    // This early return skips the final not-loading message, so
                                    // the lock is released here.
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                                    return;
                                }

                                // The count goes first, then the voltage list and the current
                                // list, then the save command. All four writes use the same device
                                // parameters and chassis address. With three points the count
                                // argument is "3" and each list carries three comma-separated
                                // values.
                                int DataCount = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Count();
                                //Send Command To Set DataCount & Chargecurrentvalues & chargevoltValues
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDataCount, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + DataCount.ToString());


                                // The voltage and current lists are built in the same loop from
                                // the same items, so entry n in both lists belongs to point n.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeStopVoltPoints, SelectedDevice.DeviceParam,
                                    SelectedDevice.DeviceInfo.ChassisAddress) + " " + tempvoltvalue?.ToString());

                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileChargeCurrPoints, SelectedDevice.DeviceParam,
                                    SelectedDevice.DeviceInfo.ChassisAddress) + " " + tempvoltcurrvalue?.ToString());

                                //Send Save Command To Save Current All Values
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSave, SelectedDevice.DeviceParam,
                                    SelectedDevice.DeviceInfo.ChassisAddress));
                                // Reloading the points after the save runs on the UI thread,
                                // because that method works on data the view shows. The worker
                                // waits for it before releasing the loading lock.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    LoadChargeProfileDataPoints();
                                });

                                #endregion ChargeProfile Data Points
                            }
                            else
                            {
                                // A range failure is reported without writing anything. The flags
                                // are adjusted inside the dispatcher lambda only to choose which
                                // message to show.
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    string message = string.Empty;
                                    // When both flags are false, only one failing index can be
                                    // known, because the search loop stops at the first problem.
                                    // The branch keeps the flag whose index was found. Example: a
                                    // first point of 12 V on a 10 V module sets voltindexValue to
                                    // 0 and leaves the current index at -1, so the voltage message
                                    // is shown.
                                    if (!VoltLimit && !CurrLimit)
                                    {
                                        if (voltindexValue == -1)
                                        {
                                            VoltLimit = true;
                                            CurrLimit = false;
                                        }
                                        else if (currindexValue == -1)
                                        {
                                            VoltLimit = false; 
                                            CurrLimit = true;
                                        }
                                    }

                                    if (!VoltLimit)
                                    {
                                        // The index is shown counting from one, so the first point
                                        // is reported as index 1.
                                        message = "Data validation failed for 'Charge Profile Data' at Index: " + (voltindexValue + 1).ToString()
                                             + ".!"+"\n'Charge To Voltage' Value is either negative or"+"\nexceeding module limit";
                                    }
                                    else if (!CurrLimit)
                                    {
                                        message = "Data validation failed for 'Charge Profile Data' at Index: " + (currindexValue + 1).ToString()
                                            + ".!" + "\n'Charge Current value' is either negative or" + "\nexceeding module limit";
                                    }
                                    else
                                    {
                                        // Reached only when both flags are false and neither index
                                        // was found by the search loop.
                                        message = "Stop Voltage & Battery Current value exceed module limit.";
                                    }
                                    RadWindow.Alert(new DialogParameters()
                                    {
                                        Content = message,
                                        Owner = System.Windows.Application.Current.MainWindow
                                    });
                                });
                            }
                        }
                        else
                        {
                            // Reported when the voltage points are not non-decreasing. Nothing is
                            // sent to the device in this case.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                string message = "Data validation failed for 'Charge Profile Data'.! " + Environment.NewLine + "Charge To Voltage points should be in ascending order";
                                RadWindow.Alert(new DialogParameters()
                                {
                                    Content = message,
                                    Owner = System.Windows.Application.Current.MainWindow
                                });
                            });
                        }
                    }
                    #endregion Charge
                    #region Discharge
                    else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
                    {
                        #region DischargeProfileValidation
                        // As in the charge branch, this builder holds the currents (discharge
                        // currents here) and the other holds the voltages.
                        StringBuilder tempvoltcurrvalue = new StringBuilder();
                        StringBuilder tempvoltvalue = new StringBuilder();
                        int voltindexValue = -1;
                        int currindexValue = -1;
                        string samplevoltValue;
                        string samplecurrValue;
                        var observablevalues = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection;
                        // Discharge points must be ordered by falling voltage, so the comparison
                        // copy is sorted descending. Example: 4.2, 3.8, 3.0 matches its sorted
                        // copy at every index and passes.
                        var sortedCollection = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.OrderByDescending(x => x.ProfileBattteryVoltage).ToList();

                        bool ValueCheck = true;
                        bool VoltLimit = true;
                        bool CurrLimit = true;
                        double subValue = 0.0d;
                        // Same single-pass fold as for charge. Only the current rule differs, and
                        // on an empty collection every flag stays true.
                        for (int index = 0; index < observablevalues.Count; index++)
                        {
                            subValue = Convert.ToDouble(observablevalues[index].ProfileBattteryVoltage) - Convert.ToDouble(sortedCollection[index].ProfileBattteryVoltage);
                            ValueCheck &= (subValue == 0.0d);

                            VoltLimit &= ((observablevalues[index].ProfileBattteryVoltage < SelectedDevice.Module.Rating.Volt) && observablevalues[index].ProfileBattteryVoltage >= 0d);
                            // Discharge current is expected as zero or negative and must stay
                            // above the module's negative current rating. Example: with CurrNeg at
                            // -5, -4.9 passes, while -5 and 0.1 fail.
                            CurrLimit &= ((observablevalues[index].ProfileDischargeCurrent > SelectedDevice.Module.Rating.CurrNeg) && observablevalues[index].ProfileDischargeCurrent <= 0d);
                        }

                        // Finds the first offending point for the alert, stopping at the first
                        // problem. The current test mirrors the flag rule: at or below CurrNeg, or
                        // above zero.
                        for (int index = 0; index < observablevalues.Count; index++)
                        {
                            if (observablevalues[index].ProfileBattteryVoltage > SelectedDevice.Module.Rating.Volt || observablevalues[index].ProfileBattteryVoltage < 0d)
                            {
                                voltindexValue = index;
                                break;
                            }
                            if (observablevalues[index].ProfileDischargeCurrent <= SelectedDevice.Module.Rating.CurrNeg || observablevalues[index].ProfileDischargeCurrent > 0d)
                            {
                                currindexValue = index;
                                break;
                            }
                        }
                        #endregion
                        // Order failure takes precedence over range failure, as for charge.
                        if (ValueCheck)
                        {
                            if (VoltLimit && CurrLimit)
                            {
                                #region Transfer Discharge Profile Data Points

                                // Same invariant-culture, comma-joined formatting as the charge
                                // lists. Negative currents keep their minus sign, for example
                                // "-1.5,-2".
                                foreach (DischargePRofileGraphParams tempvar in SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection)
                                {
                                    samplevoltValue = tempvar.ProfileBattteryVoltage.ToString(CultureInfo.InvariantCulture);
                                    samplecurrValue = tempvar.ProfileDischargeCurrent.ToString(CultureInfo.InvariantCulture);

                                    if (tempvoltvalue.Length >= 1)
                                    {
                                        tempvoltvalue.Append("," + samplevoltValue);
                                    }
                                    else
                                    {
                                        tempvoltvalue.Append(samplevoltValue);
                                    }
                                    if (tempvoltcurrvalue.Length >= 1)
                                    {
                                        tempvoltcurrvalue.Append("," + samplecurrValue);

                                    }
                                    else
                                    {
                                        tempvoltcurrvalue.Append(samplecurrValue);
                                    }
                                }

                                // Discharge stop settings are checked on voltage and stop time
                                // only. No capacity value takes part in this check.
                                if (SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.Value == 0d ||
                                    (SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours == 0 &&
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes == 0 &&
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds == 0))
                                {
                                    // The alert is shown on the UI thread while the worker waits
                                    // for the dispatcher call.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // Displaying values that contains zero
                                        string message = "'Battery Regulated Volt' or\n'Stop Time' value is set to zero";
                                        RadWindow.Alert(new DialogParameters()
                                        {
                                            Content = message,
                                            Owner = System.Windows.Application.Current.MainWindow
                                        });
                                    });
                                    // The early return bypasses the final not-loading message, so
                                    // the lock is released before returning.
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                                    return;
                                }

                                // Same write order as for charge: the shared data-count command,
                                // then the discharge voltage list and current list, then the
                                // shared save command.
                                int dischargeCount = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Count();

                                //Send Command To Set Discharge Datapoints
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDataCount, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + dischargeCount.ToString());
                                // The voltage and current lists are written in the same point
                                // order, so position n in each list refers to the same row.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeStopVoltPoints, SelectedDevice.DeviceParam,
                                   SelectedDevice.DeviceInfo.ChassisAddress) + " " + tempvoltvalue?.ToString());

                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BattTestProfileDischargeCurrPoints, SelectedDevice.DeviceParam,
                                   SelectedDevice.DeviceInfo.ChassisAddress) + " " + tempvoltcurrvalue?.ToString());

                                //Send Save Command To Save Current All Values
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSave, SelectedDevice.DeviceParam,
                                    SelectedDevice.DeviceInfo.ChassisAddress));
                                // Discharge points are reloaded on the UI thread after the save,
                                // before the loading lock is released.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    LoadDischarProfileDataPoints();
                                });
                                #endregion Discharge Profile Message Transfer
                            }
                            else
                            {
                                // The message is chosen on the UI thread. The flags are reused
                                // only to pick which failure to describe.
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    string message = string.Empty;
                                    // Both flags false with one index known: the branch keeps the
                                    // kind whose index was recorded, matching the charge logic.
                                    if (!VoltLimit && !CurrLimit)
                                    {
                                        if (voltindexValue == -1)
                                        {
                                            VoltLimit = true;
                                            CurrLimit = false;
                                        }
                                        else if (currindexValue == -1)
                                        {
                                            VoltLimit = false;
                                            CurrLimit = true;
                                        }
                                    }
                                    
                                    if (!VoltLimit)
                                    {
                                        // The index is reported counting from one.
                                        message = "Data validation failed for 'Discharge Profile Data' at Index: " +
                                            (voltindexValue + 1).ToString() + ".!"+"\n'Discharge To Voltage' Value is either negative or"+"\nexceeding module limit";
                                    }
                                    else if (!CurrLimit)
                                    {
                                        message = "Data validation failed for 'Discharge Profile Data' at Index: " +
                                            (currindexValue + 1).ToString() + ".!" + "\n'Discharge Current' Value is either positive or" + "\nexceeding module limit";
                                    }
                                    else
                                    {
                                        // Shown when both limits failed but the search loop
                                        // located neither index.
                                        message = "Stop Voltage & Battery Current value exceed module limit.";
                                    }
                                   
                                    RadWindow.Alert(new DialogParameters()
                                    {
                                        Content = message,
                                        Owner = System.Windows.Application.Current.MainWindow
                                    });
                                });
                            }
                        }
                        else
                        {
                            // Descending order is required for discharge voltages, and no device
                            // write happens on this path.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                string message = "Data validation failed for 'Discharge Profile Data'.!" + Environment.NewLine + "Discharge To Voltage points must be in descending order";
                                RadWindow.Alert(new DialogParameters()
                                {
                                    Content = message,
                                    Owner = System.Windows.Application.Current.MainWindow
                                });
                            });
                        }
                    }
                    //this will allow other modules to load demo device on UI
                    // After transferring data back to device without taking data back from device
                    // this will again allow demo device to get loaded from 1st to finish UI
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                    #endregion Discharge
                    }
                    catch (Exception ex)
                    {
                        // Any failure on the worker is logged by message only, and the loading
                        // lock is released so other modules can write again.
                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            }
            catch (Exception ex)
            {
                // Logs failures raised while starting the task. Work already inside the task
                // reports through the inner handler.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Handler shaped for a window-closed event; it carries no logic.
        /// </summary>
        private void OnConfirmationTransferProfileToDevice(object sender, WindowClosedEventArgs e)
        {
        }
        
        #region  OnDeleteProfileCommand/OnCancelDeleteProfileCommand/OnConfirmationDeleteProfileFromDevice
        /// <summary>
        /// Deletes the profile selected for the current mode, then refreshes that mode's profile
        /// list. Runs synchronously on the calling thread. Any exception is logged and the lists
        /// may be left as they were.
        /// </summary>
        private void OnDeleteProfileCommand()
        {
            try
            {
                // Mode is matched by name, ignoring case, as in the transfer. Any other mode does
                // nothing.
                if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
                {
                    // A demo device gets the profile name as is. A real device gets the name
                    // trimmed and wrapped in double quotes, so a name like " A1 " is sent as "A1"
                    // in quotes.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileDelete, SelectedDevice.DeviceParam,
                            SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name);
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileDelete, SelectedDevice.DeviceParam,
                                        SelectedDevice.DeviceInfo.ChassisAddress) + " " +
                                        "\"" + SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name.Trim() + "\"");
                    }

                    // The catalog is read back after the delete so the list reflects what the
                    // device now holds.
                    string result = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileCatalog);
                    // For a demo device the read reply is not used. The deleted name is removed
                    // from the local list instead.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Remove(SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name);
                    }
                    else
                    {
                        // The device reply is a comma-separated list of profile names that
                        // replaces the local catalog.
                        string[] array_values = result.Split(',');
                        if (array_values.Length > 0)
                        {
                            // IsJustRead is true only while the catalog is cleared and is reset
                            // right after, before the new names are added.
                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = true;

                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Clear();
                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = false;

                            // Empty entries are skipped and the rest are trimmed. Example: "P1,
                            // P2,," yields P1 and P2.
                            foreach (var item in array_values)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Add(item.Trim());
                                }
                            }
                        }
                        // For charge, the profile selection is cleared after every real-device
                        // refresh. Demo devices keep it.
                        IsSeqProfileSelected = false;
                    }
                }
                else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
                {
                    // Same quoting rule as for charge: raw name for a demo device, trimmed and
                    // quoted name for a real one.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileDelete, SelectedDevice.DeviceParam,
                                        SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name);
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileDelete, SelectedDevice.DeviceParam,
                                        SelectedDevice.DeviceInfo.ChassisAddress) + " " +
                                        "\"" + SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name.Trim() + "\"");
                    }
                    // Reads the catalog after deleting so the discharge list can be rebuilt from
                    // the device's state.
                    string result = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileCatalog);
                    // For a demo device, only the local name is removed and the reply is ignored.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Remove(SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name);
                    }
                    else
                    {
                        // The comma-separated reply replaces the local discharge catalog.
                        string[] array_values = result.Split(',');
                        if (array_values.Length > 0)
                        {
                            // The flag is raised only around Clear and lowered before
                            // repopulating, as in the charge branch.
                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = true;

                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Clear();
                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = false;

                            // Blank entries are dropped and surrounding spaces are trimmed before
                            // each name is added.
                            foreach (var item in array_values)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Add(item.Trim());
                                }
                            }

                            // For discharge, the selection is cleared inside the refresh block,
                            // after the list has been rebuilt.
                            IsSeqProfileSelected = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {     // all exceptions are caught and logged
                // Exceptions from device writes or reads end the delete early and are only logged.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Deletes every profile of the current mode from the device, then reads that mode's
        /// catalog again (a demo device's list is emptied here).
        /// </summary>
        private void OnDeleteAllProfileCommand()
        {
            try
            {
                // The mode is taken from the enum here rather than the name, so any mode other
                // than Charge sends the discharge delete-all command.
                bool isCharge = SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.ModeEnum == BatteryTestOperatingModeEnum.Charge;
                // The delete-all command is sent without arguments.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(isCharge ? CommandNames.BatteryChargeProfileDeleteAll : CommandNames.BatteryDischarProfileDeleteAll, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                if (SelectedDevice.IsDemoDevice)
                {
                    // As for a single delete, a demo device's list is emptied locally.
                    (isCharge ? SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog : SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog).Clear();
                }

                // Reloads the battery mode data after the delete so the view reflects the device.
                getBatteryModeData();
            }
            catch (Exception ex)
            {
                // A failed write or reload is logged and the remaining steps are skipped.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        #endregion  OnDeleteProfileCommand/OnCancelDeleteProfileCommand/OnConfirmationDeleteProfileFromDevice

        #endregion
    }
}

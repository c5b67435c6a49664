/*
 * Handles a battery-test view model's profile editing: it creates a named charge or discharge
 * profile on the connected device, edits the rows of the current profile's point table, clears
 * that table, clears device faults and shows a fault window. The device write and read-back for a
 * new profile run on a worker thread, and every change to the UI-bound catalogs and profile list
 * goes through the dispatcher. Each command picks the charge or the discharge side by comparing
 * the sequence's test-mode name, case-insensitively, with "charge" or "discharge"; any other name
 * makes the row, clear and create commands do nothing on either side. Row edits keep the editor's
 * selection on a nearby row. The fault window is kept in one field, so only one is open at a time.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using DCRegen.Views.SubViews.SteadyState;
using DeviceCommunication;
using DeviceCommunication.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Diagrams.Core;
using MessageBoxOptions = System.Windows.MessageBoxOptions;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {
        # region ::New Profile Create::

        /// <summary>
        /// Validates the typed name on the UI thread, then writes the new profile to the device and
        /// reads the catalog, the selected profile and its limits back into the model on a worker
        /// task. Validation runs in a fixed order: the catalog size limit first, then an empty
        /// name, then the character rule.
        /// </summary>
        private void OnCreateNewProfileCommand()
        {
            try
            {
                // The limit is checked on both catalogs, whatever the current mode. So creating a
                // charge profile is refused while the discharge catalog holds 15 or more entries,
                // and the reverse also holds.
                if (SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Count() >= 15 || SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Count() >= 15)
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "Curve List exceed the limit, Please delete a curve to add further.",
                        Owner = System.Windows.Application.Current.MainWindow,
                    });
                }
                else if (!string.IsNullOrEmpty(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText))
                {
                    Regex regex = new Regex(@"[^a-zA-Z0-9\\s]");
                    // IsMatch is true as soon as one character falls outside the pattern's class.
                    // For example, "Cell1" passes, while "Cell 1" and "Cell-1" both show the alert
                    // and nothing is sent to the device.
                    if (regex.IsMatch(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.ToString()))
                    {
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = "Special Charecters and spaces are not allowed ",
                            Owner = System.Windows.Application.Current.MainWindow,
                        });

                    }
                    else
                    {


                        // The work is queued with Task.Run and not awaited, so this method returns
                        // at once. The device calls below then run off the UI thread, and the
                        // catch at the end of the method only sees exceptions thrown before the
                        // task is started.
                        Task.Run(() =>
                        {
                            // The loading message is sent before any device traffic and cleared at
                            // the end of the task, with CanDemoDeviceLoad set the other way each
                            // time, so recipients know the whole create sequence is in progress.
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                            if (SelectedDevice.IsDemoDevice)
                            {
                                // For a demo device the name is appended after a space without
                                // quotes, and no save command follows.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText);


                            }
                            else
                            {
                                // On a real device, the name "NONE" in any letter case is never
                                // written or saved. The catalog is still read and the model is
                                // refreshed as below.
                                if (SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.ToUpper() != "NONE")
                                {
                                    
                                    // The add command takes the name in double quotes. The save
                                    // command follows at once, so the profile is added and then
                                    // saved in that order.
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText + "\"");
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                                }
                            }


                            // The catalog is read once here for both modes. The reply is parsed
                            // below only on the non-demo paths, which split it on commas.
                            var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileCatalog);

                            // The mode name is compared after ToLowerInvariant on both sides, so
                            // "Charge", "CHARGE" and "charge" all select this branch.
                            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
                            {
                                if (SelectedDevice.isDemoDevice)
                                {
                                    // In demo mode the catalog is not read back. The typed name is
                                    // appended locally on the UI thread, and the first entry
                                    // containing it, ignoring case, becomes the selected profile.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() => SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Add(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText));
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.ToLowerInvariant()));
                                }
                                else
                                {
                                    // The catalog reply is split on commas. For example, "P1,
                                    // P2,," gives "P1", " P2", "" and "". The empty parts are
                                    // skipped and the rest are trimmed, so the catalog ends up as
                                    // P1 and P2.
                                    var demchargeprofiles = res.Split(',');
                                    if (demchargeprofiles.Length > 0)
                                    {
                                        // The catalog is emptied before it is refilled, so it
                                        // holds exactly the device's list afterwards. IsJustRead
                                        // on the selected profile is raised only for the duration
                                        // of this Clear, inside the same UI-thread call.
                                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = true;
                                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Clear();
                                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = false;
                                        });
                                        // Each Add goes through Dispatcher.Invoke, which runs on
                                        // the UI thread and waits for it to finish. The worker
                                        // therefore adds entries one at a time, in the order the
                                        // device sent them.
                                        foreach (string Row in demchargeprofiles)
                                        {
                                            // if current are is not empty...
                                            if (!string.IsNullOrEmpty(Row))
                                            {
                                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.Add(Row.Trim());
                                                });

                                            }
                                        }
                                    }
                                    // The device's current profile is read after the catalog has
                                    // been rebuilt, so the lookup below searches the fresh list.
                                    var res1 = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileSelect);
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = true;
                                    // The selection is the first catalog entry that contains the
                                    // reply, ignoring case. This is a substring match, not an
                                    // equality test: with a catalog of "PACK10" and "PACK1" and a
                                    // reply of "PACK1", "PACK10" is chosen because it comes first.
                                    // If nothing matches, Name is set to null.
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.FirstOrDefault(x => x.ToLowerInvariant().Contains(res1.ToLowerInvariant()));

                                    // Only the device path sets this flag. The demo path leaves it
                                    // unchanged.
                                    IsSeqProfileSelected = true;
                                }
                                // IsJustRead is set on each limit before its value is assigned
                                // from the device read, and cleared after, as an unchanged value
                                // raises no change.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead = true;
                                // The three charge limits are read one command at a time in this
                                // order: voltage limit, stop capacity, then termination current.
                                // Their IsJustRead flags stay up until all three values are
                                // assigned.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeVoltageLimit);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopCapacity);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeTerminationCurrent);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.IsJustRead = false;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.IsJustRead = false;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.IsJustRead = false;
                                // The stop time is read as a double number of seconds and is
                                // spread over the three time fields below.
                                var time = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopTime); ;
                                // The stop time arrives in seconds and is split into parts. For
                                // example, 3725 s gives 1 h 2 min 5 s, and 90000 s gives 25 h.
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed = TimeSpan.FromSeconds(time);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                                // Hours takes the truncated TotalHours, not the Hours component,
                                // so stop times of a day or longer are kept in full. Minutes and
                                // Seconds take the remaining components. IsJustRead is raised
                                // again before each of the three parts and lowered once after the
                                // last.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.TotalHours;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Minutes;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileStopTimeElapsed.Seconds;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.IsJustRead = false;
                                // Each charge catalog entry is appended to ProfileCollection,
                                // tagged "Charge", in a single UI-thread call. This method adds to
                                // that collection and never removes from it.
                                System.Windows.Application.Current.Dispatcher.Invoke(() => SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog.ForEach(x =>
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection.Add(new ProfileList
                                    {
                                        ProfileName = x,
                                        ProfileType = "Charge"
                                    });
                                }));
                                // The data points are loaded after the catalog, the selection and
                                // the limits are in place, and the typed name is cleared only
                                // after that, so the demo path's lookup above still had the name
                                // to match.
                                LoadChargeProfileDataPoints();
                                SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText = string.Empty;
                            }
                            else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
                            {
                                // The demo discharge path works like the charge one: it appends
                                // the typed name locally and selects the first entry containing
                                // it, ignoring case, without reading back from the device.
                                if (SelectedDevice.isDemoDevice)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(() => SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Add(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText));
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.ToLowerInvariant()));
                                }
                                else
                                {
                                    // The discharge catalog is rebuilt the same way as the charge
                                    // one: a comma split, a Clear with IsJustRead raised around
                                    // it, then one trimmed Add per non-empty part.
                                    var disChargprofiles = res.Split(',');
                                    if (disChargprofiles.Length > 0)
                                    {
                                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = true;
                                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Clear();
                                            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = false;
                                        });
                                        foreach (string Row in disChargprofiles)
                                        {
                                            // if current are is not empty...
                                            if (!string.IsNullOrEmpty(Row))
                                            {
                                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.Add(Row.Trim());
                                                });

                                            }
                                        }
                                    }
                                    var res1 = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileSelect);
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = true;
                                    // As on the charge side, the first discharge entry containing
                                    // the device's reply, ignoring case, is selected, and null is
                                    // stored if there is none.
                                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.FirstOrDefault(x => x.ToLowerInvariant().Contains(res1.ToLowerInvariant()));
                                    IsSeqProfileSelected = true;
                                }
                                // Only two discharge limits are read, voltage limit and then stop
                                // capacity. This side has no termination-current read.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeVoltageLimit);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopCapacity);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.IsJustRead = false;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.IsJustRead = false;
                                // The discharge stop time is seconds from the device. For example,
                                // 5400 s gives 1 h, 30 min and 0 s in the fields below.
                                var Distime = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopTime);
                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed = TimeSpan.FromSeconds(Distime);
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Hours = (int)SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.TotalHours;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Minutes = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Minutes;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = true;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.Seconds = SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileStopTimeElapsed.Seconds;
                                SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.IsJustRead = false;
                                // Each discharge catalog entry is appended to ProfileCollection,
                                // tagged "Discharge".
                                System.Windows.Application.Current.Dispatcher.Invoke(() => SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog.ForEach(x =>
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection.Add(new ProfileList
                                    {
                                        ProfileName = x,
                                        ProfileType = "Discharge"
                                    });
                                }));
                                LoadDischarProfileDataPoints();
                                SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText = string.Empty;
                            }


                            // The loading flag is cleared only when the task reaches this line. If
                            // an earlier step in the task throws, this line is not reached.
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });


                        });
                    }
                }
                else
                {
                    // This alert is reached only for a null or empty name, because the limit check
                    // above runs first.
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = $"Profile Name Cannot be Name.",
                        Owner = System.Windows.Application.Current.MainWindow,
                    });
                }
            }
            catch (Exception Ex)
            {
                // Only the exception message is logged. Nothing is rethrown, and no alert is shown
                // to the user.
                Logger.Log(Logger.LogSeverity.Error, Ex.Message);
            }
        }
        #endregion

        #region ::Insert/Add Row,Above/Below,Delete A Row::

        /// <summary>
        /// Inserts the row.
        /// </summary>
        private void OnInsertStepCommand()
        {
            // Inserts a blank point above the selected row of the current profile's table, or at
            // the top when nothing is selected. The table is capped at 10 points.
            int currentEntryIndex = 0;
            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
            {
                // Count() < 10 allows an insert while the table holds up to 9 points, so the table
                // never grows past 10.
                if (SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Count() < 10)
                {
                    if (Views.ChargeProfileEditorControl.SelectedItem != null)
                    {
                        // IndexOf returns -1 when the selected item is not a charge point or is
                        // not in this collection. That case falls into the insert at 0 below.
                        currentEntryIndex = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.IndexOf(Views.ChargeProfileEditorControl.SelectedItem as ChargePRofileGraphParams);
                        ChargePRofileGraphParams newEntry = new ChargePRofileGraphParams();
                        // Inserting at the selected index pushes the selected row down by one. For
                        // example, with row 3 selected in a 5-row table, the new point becomes row
                        // 3 and the old row moves to 4. Index 0 and -1 both insert at the top.
                        if (currentEntryIndex > 0)
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Insert(currentEntryIndex, newEntry);
                        }
                        else
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Insert(0, newEntry);
                        }
                        // The new blank point becomes the selection, so repeated inserts keep
                        // stacking above it.
                        Views.ChargeProfileEditorControl.SelectedItem = newEntry;

                    }
                    else
                    {
                        // With nothing selected, the point goes to the top of the table, not the
                        // end.
                        ChargePRofileGraphParams newEntry = new ChargePRofileGraphParams();
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Insert(0, newEntry);
                        Views.ChargeProfileEditorControl.SelectedItem = newEntry;
                    }
                }
                else
                {
                    // Shown when the table already holds 10 points. The table is left unchanged.
                    string message = "Cannot add new line .!" + Environment.NewLine + "Charge Profile Points are limited to 10.!";
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = message,
                        Owner = System.Windows.Application.Current.MainWindow,
                    });
                }
            }
            else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
            {
                if (SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Count() < 10)
                {
                    if (Views.DischargeProfileEditorControl.SelectedItem != null)
                    {
                        // The discharge table follows the same rules as the charge table: a
                        // 10-point cap, and an insert at the selected index, or at 0 when that
                        // index is 0 or -1.
                        currentEntryIndex = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.IndexOf(Views.DischargeProfileEditorControl.SelectedItem as DischargePRofileGraphParams);
                        DischargePRofileGraphParams newEntry = new DischargePRofileGraphParams();
                        if (currentEntryIndex > 0)
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Insert(currentEntryIndex , newEntry);
                        }
                        else
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Insert(0, newEntry);
                        }
                        Views.DischargeProfileEditorControl.SelectedItem = newEntry;

                    }
                    else
                    {
                        DischargePRofileGraphParams newEntry = new DischargePRofileGraphParams();
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Insert(0, newEntry);
                        Views.DischargeProfileEditorControl.SelectedItem = newEntry;
                    }
                }
                else
                {
                    string message = "Cannot add new line .!" + Environment.NewLine + "Discharge Profile Points are limited to 10.!";
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = message,
                        Owner = System.Windows.Application.Current.MainWindow,
                    });
                }
            }
        }

        /// <summary>
        /// Inserts the row below.
        /// </summary>
        private void OnInsertStepBelowCommand()
        {
            // Inserts a blank point just below the selected row. It shares the 10-point cap with
            // the insert-above command.
            int currentEntryIndex = 0;
            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
            {
                if (SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Count() < 10)
                {
                    if (Views.ChargeProfileEditorControl.SelectedItem != null)
                    {
                        // IndexOf gives -1 when the selection is not in the table. Adding one then
                        // gives 0, so the point goes to the top.
                        currentEntryIndex = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.IndexOf(Views.ChargeProfileEditorControl.SelectedItem as ChargePRofileGraphParams);
                        ChargePRofileGraphParams newEntry = new ChargePRofileGraphParams();
                        // Inserting at index + 1 puts the point directly under the selection. For
                        // example, with the last row of a 5-row table selected (index 4), the
                        // insert at 5 equals Count and appends at the end.
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Insert(currentEntryIndex + 1, newEntry);
                        Views.ChargeProfileEditorControl.SelectedItem = newEntry;
                    }
                    else
                    {
                        // With nothing selected, the new point goes to the top, the same as in the
                        // insert-above command.
                        ChargePRofileGraphParams newEntry = new ChargePRofileGraphParams();
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Insert(0, newEntry);
                        Views.ChargeProfileEditorControl.SelectedItem = newEntry;
                    }
                }
                else
                {
                    string message = "Cannot add new line .!" + Environment.NewLine + "Charge Profile Points are limited to 10.!";
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = message,
                        Owner = System.Windows.Application.Current.MainWindow,
                    });
                }
            }
            else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
            {
                if (SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Count() < 10)
                {
                    if (Views.DischargeProfileEditorControl.SelectedItem != null)
                    {
                        currentEntryIndex = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.IndexOf(Views.DischargeProfileEditorControl.SelectedItem as DischargePRofileGraphParams);
                        DischargePRofileGraphParams newEntry = new DischargePRofileGraphParams();
                        // The discharge point goes under the selected row at index + 1, with the
                        // same -1 to 0 case as the charge side.
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Insert(currentEntryIndex + 1, newEntry);
                        Views.DischargeProfileEditorControl.SelectedItem = newEntry;
                    }
                    else
                    {
                        DischargePRofileGraphParams newEntry = new DischargePRofileGraphParams();
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Insert(0, newEntry);
                        Views.DischargeProfileEditorControl.SelectedItem = newEntry;
                    }
                }
                else
                {
                    string message = "Cannot add new line .!" + Environment.NewLine + "Discharge Profile Points are limited to 10.!";
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = message,
                        Owner = System.Windows.Application.Current.MainWindow,
                    });
                }
            }
        }

        /// <summary>
        /// Deletes the selected row.
        /// </summary>
        private void OnDeleteStepCommand()
        {
            // Removes the selected point from the current profile's table and moves the selection
            // to the row that was just above it, or to the new first row.
            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
            {
                // Nothing happens unless the selection is non-null and actually belongs to this
                // table, so a stale selection cannot remove anything.
                if (Views.ChargeProfileEditorControl.SelectedItem != null && SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Contains(Views.ChargeProfileEditorControl.SelectedItem as ChargePRofileGraphParams))
                {
                    var index = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.IndexOf(Views.ChargeProfileEditorControl.SelectedItem as ChargePRofileGraphParams);
                    // Index 0 is bumped to 1 so that index - 1 below still points at the new first
                    // row. For example, deleting row 0 of [A, B, C] selects B, and deleting row 2
                    // of [A, B, C] selects B.
                    if (index == 0)
                    {
                        index = 1;
                    }

                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Remove(Views.ChargeProfileEditorControl.SelectedItem as ChargePRofileGraphParams);
                    // After the last point is removed the table is empty, so no row is selected
                    // and the indexer is not called.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Count > 0)
                    {
                        Views.ChargeProfileEditorControl.SelectedItem = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection[index - 1];
                    }
                }

            }
            else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
            {
                if (Views.DischargeProfileEditorControl.SelectedItem != null && SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Contains(Views.DischargeProfileEditorControl.SelectedItem as DischargePRofileGraphParams))
                {
                    var index = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.IndexOf(Views.DischargeProfileEditorControl.SelectedItem as DischargePRofileGraphParams);
                    if (index == 0)
                    {
                        index = 1;
                    }

                    // The discharge table uses the same rule: the row above the removed one is
                    // selected, or the new first row when row 0 was removed.
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Remove(Views.DischargeProfileEditorControl.SelectedItem as DischargePRofileGraphParams);
                    if (SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Count > 0)
                    {
                        Views.DischargeProfileEditorControl.SelectedItem = SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection[index - 1];
                    }
                }
            }
        }
        /// <summary>
        /// Deletes All Rows
        /// </summary>
        private void OnClearAllStepsCommand()
        {
            // The message stays empty when the mode is neither charge nor discharge. The
            // confirmation dialog is still shown in that case.
            string message = "";

            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
            {
                message = ("Are you sure you want to delete the charge profile list?");
            }
            else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
            {
                message = ("Are you sure you want to delete the discharge profile list?");
            }

            // The dialog's OK and Cancel buttons are relabelled Yes and No. The handler is
            // attached before Confirm is called, so it runs when the dialog closes.
            DialogParameters dialogParam = new DialogParameters
            {
                Content = message,
                OkButtonContent = "Yes",
                CancelButtonContent = "No"
            };

            dialogParam.Closed += OnConfirmationClearProfileWindowClosed;

           

            dialogParam.Owner = System.Windows.Application.Current.MainWindow;
            RadWindow.Confirm(dialogParam);
        }
        /// <summary>
        /// Called when [confirmation window closed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WindowClosedEventArgs"/> instance containing the event data.</param>
        private void OnConfirmationClearProfileWindowClosed(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool, so only an explicit Yes clears the table. No, or
            // closing the dialog, leaves it as it is.
            if (e.DialogResult == true)
            {
                // The mode is checked again when the dialog closes, so the table cleared is the
                // one for the mode in effect at that moment.
                if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "Charge".ToLowerInvariant())
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Clear();
                }
                else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() == "discharge".ToLowerInvariant())
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Clear();
                }
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Called when [clear a fault].
        /// </summary>
        private void OnClearFault()
        {
            // Sends the clear-error command to the device. Nothing is read back here to confirm
            // that the fault cleared.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ClearError, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
        }

        /// <summary>
        /// Openings the window.
        /// </summary>
        private void OnShowDetails()
        {
            // The field serves as a single-instance guard. While a fault window is open, further
            // calls do nothing: the status is not reread and the window is not brought forward.
            if (faultWindow == null)
            {
                // The fault status is read and decoded before the window is built, so its bindings
                // show the current faults as soon as it opens. GetFaults runs only when CheckFault
                // reports a fault in the string.
                var faultstring = ReadValue.ReadString(SelectedDevice, CommandNames.SystemFaultStatus);
                if (SelectedDevice.Module.DeviceFault.CheckFault(faultstring))
                {
                    SelectedDevice.Module.DeviceFault.GetFaults(faultstring);
                }
                faultWindow = new FaultWindow();
                // The window binds to this view model, so its data comes from the same
                // SelectedDevice fault model filled above.
                faultWindow.DataContext = this;
                faultWindow.Visibility = System.Windows.Visibility.Visible;
                faultWindow.Title = "Fault Status";
                // The handler is attached before Show, so closing the window always resets the
                // field.
                faultWindow.Closed += faultWindow_Closed;
                faultWindow.ResizeMode = System.Windows.ResizeMode.CanResize;
                faultWindow.Show();
            }
        }
        /// <summary>
        /// Called when [window closed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void faultWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the field lets the next call open a fresh window with a new fault read.
            faultWindow = null;
        }

        #endregion
    }
}

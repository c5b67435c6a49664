/*
 * Runs the battery test sequence commands: starting and stopping a loaded sequence; saving,
 * loading, creating and deleting sequences on the selected device; and editing and previewing the
 * local step table. Device actions send SCPI text built by SCPICommandNames.SetSCPICommand from a
 * CommandNames value, DeviceParam and ChassisAddress through CommunicationService.Write, and
 * replies come back through ReadValue. The methods share
 * SelectedDevice.Module.BatteryTestDeviceModel: the step table TestSequenceTableParams,
 * SequenceCatalog, SelectedSequence and the BatSeqLoaded and IsSequenceRunning flags. A sequence
 * can only be run after OnLoadSequenceCommand has set BatSeqLoaded. The longer device exchanges
 * run on Task.Run and raise and clear IsLoadingMessageItem through WeakReferenceMessenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows;
using Telerik.Windows.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Telerik.Windows.Controls.ChartView;
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication.Logging;
using static Telerik.Windows.Diagrams.Core.CommonExtensions;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {
        #region Commands

        /// <summary>
        /// Run Sequence Command
        /// </summary>
        private void OnRunSequenceCommand()
        {
            // BatSeqLoaded is set only by OnLoadSequenceCommand from the device's reply, so
            // running requires a successful load first.
            if (SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded)
            {
                // Starting an already enabled timer is skipped, so repeated Run clicks leave one
                // running timer.
                if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.IsEnabled)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Start();
                }
                // The output state command is built for this device and chassis, then " ON" is
                // appended, so the device gets one line such as "<command> ON".
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "ON");
                SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = true;
                // Every step's Status is reset to the empty string, so nothing from an earlier run
                // shows against the steps.
                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.ForEach(x => x.Status = "");
            }
            else
            {
                // The alert is sent through the application dispatcher, so it is shown on the UI
                // thread even if the command is invoked from elsewhere.
                Application.Current.Dispatcher.Invoke(() => RadWindow.Alert(new DialogParameters { Content = "Battery Sequence not Loaded.!" + Environment.NewLine + "Load battery sequence and run sequence", Owner = Application.Current.MainWindow }));
            }
        }

        /// <summary>
        /// Stop Sequence Command
        /// </summary>
        private void OnStopSequenceCommand()
        {
            // The same output state command as in OnRunSequenceCommand is sent with " OFF"
            // appended. Only the output and IsSequenceRunning change here; SequenceTimer is not
            // stopped in this method.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "OFF");
            SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = false;
        }

        /// <summary>
        /// Save Sequence Command
        /// </summary>
        private void OnSaveSequenceCommand()
        {
            // This try only covers starting the task. Exceptions thrown inside the task are logged
            // by the continuation, which also clears the loading indicator.
            try
            {
                Task.Run(() =>
                {
                    // CanDemoDeviceLoad travels with IsLoading and always takes the opposite
                    // value, false while the writes below run.
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });

                    // The device's sequence is cleared first, so the steps added below replace it
                    // rather than append to it.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqClear, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

                    foreach (TestSequenceTableParams p in SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams)
                    {
                        // The type is compared case-insensitively by lowering both sides, so
                        // "charge" and "CHARGE" both add a charge step. Rows of any other type,
                        // such as the "Delay" rows added by OnAddDelay, send no command here.
                        if (p.TestProfileType.ToLower() == "Charge".ToLower())
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqAddChargeStep, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + p.TestSequence + "\"");
                        }
                        else if (p.TestProfileType.ToLower() == "Discharge".ToLower())
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqAddDischargeStep, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + p.TestSequence + "\"");
                        }
                    }

                    // The save command is sent after every step has been added, so the device
                    // stores the rebuilt list in table order.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

                    // The indicator is cleared after the last write. An exception before this
                    // point is cleared by the continuation below.
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                }).ContinueWith(t => { Logger.Log(Logger.LogSeverity.Error, t.Exception.GetBaseException().Message); WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true }); }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        /// <summary>
        /// Load Sequence Command
        /// </summary>
        private void OnLoadSequenceCommand()
        {
            // Any failed write or read is only logged, and BatSeqLoaded keeps its previous value
            // in that case.
            try
            {
                // When a simulation profile is already loaded, only the sequence in slot 1 is
                // loaded. Otherwise the configuration in slot 1 is loaded first and then the
                // sequence, in that order.
                if (SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded)
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
                }
                else
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());

                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
                }

                // The load query's reply decides BatSeqLoaded, which gates OnRunSequenceCommand.
                string res2 = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqLoad);

                // A demo device counts as loaded when it replies "1", a real device when it
                // replies "loaded", in any letter case. Any other reply sets BatSeqLoaded to
                // false.
                SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded = SelectedDevice.IsDemoDevice ? (res2.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false) : (res2.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Create New Sequence
        /// </summary>
        private void OnCreateNewSeqCommand()
        {
            try
            {
                // The catalog is capped at 15 names. With 15 or more entries nothing is sent, and
                // only the alert is shown.
                if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Count() >= 15)
                {
                    RadWindow.Alert(new DialogParameters { Content = "Sequence List exceed the limit, Please delete a Sequenec to add further.", Owner = Application.Current.MainWindow });
                }
                else
                {
                    if (!string.IsNullOrEmpty(SelectedDevice.Module.BatteryTestDeviceModel.NewSeqText))
                    {
                        // The class matches any character other than ASCII letters, digits and the
                        // backslash. So a name such as "Seq 1" or "Seq-1" matches and is refused,
                        // while "Seq1" passes.
                        Regex regex = new Regex(@"[^a-zA-Z0-9\\s]");

                        if (regex.IsMatch(SelectedDevice.Module.BatteryTestDeviceModel.NewSeqText.ToString()))
                        {
                            RadWindow.Alert(new DialogParameters { Content = "Special Charecters and spaces are not allowed ", Owner = Application.Current.MainWindow });
                        }
                        else
                        {
                            // Device work runs off the calling thread, so every change to
                            // SequenceCatalog below is marshalled through the dispatcher.
                            Task.Run(() =>
                            {
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    // Demo devices get the name unquoted and without a save
                                    // command. Real devices get it in double quotes, followed by a
                                    // save.
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.NewSeqText);
                                }
                                else
                                {
                                    // On a real device a name equal to "NONE" in any case is not
                                    // added. The catalog is still read back and refreshed below.
                                    if (SelectedDevice.Module.BatteryTestDeviceModel.NewSeqText.ToUpper() != "NONE")
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + SelectedDevice.Module.BatteryTestDeviceModel.NewSeqText + "\"");
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                                    }
                                }                                

                                // The catalog reply is a comma-separated list of names. For
                                // example, "Seq1, Seq2" splits into "Seq1" and " Seq2", and both
                                // are trimmed before they are added.
                                string[] stringSeperators = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqCatalog).Split(',');
                                if (stringSeperators.Length > 0)
                                {
                                    // IsJustRead is true only for the Clear call and is reset
                                    // right after it, all in one dispatcher call.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Clear();
                                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                                    });
                                
                                    foreach (string item in stringSeperators)
                                    {
                                        // Empty pieces and the "NO TEST SEQUENCE FOUND" reply,
                                        // compared without case and after trimming, are dropped.
                                        // An empty device therefore leaves the catalog empty.
                                        if (!string.IsNullOrEmpty(item) && item.Trim().ToLower() != "NO TEST SEQUENCE FOUND".ToLower())
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Add(item.Trim());
                                            });
                                        }
                                    }
                                }

                                // The device is asked which sequence it has selected, and the
                                // reply is matched against the freshly rebuilt catalog.
                                string res = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqSelect);

                                // IsJustRead is set true before Name is assigned and is not reset
                                // in this method.
                                SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                                // This picks the first catalog entry that equals the device's
                                // reply, ignoring case and surrounding quotes. When
                                // nothing matches, Name becomes null and the step data is not
                                // reloaded.
                                SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.FirstOrDefault(x => string.Equals(x.Trim('"'), res.Trim().Trim('"'), StringComparison.OrdinalIgnoreCase));

                                if (SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name != null)
                                {
                                    IsSequenceSelected = true;

                                    // This inner task is not awaited. The outer task goes on to
                                    // its final IsLoading=false message, which can arrive while
                                    // the step data below is still being read. The inner task
                                    // raises the indicator again and clears it in its finally
                                    // block.
                                    Task.Run(() =>
                                    {
                                        try
                                        {
                                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });

                                            // The 300 ms pause and the 3 ms pause in the loop
                                            // space out the exchanges with the device.
                                            Thread.Sleep(300);

                                            SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection.Clear();
                                            sequenceProile_Loaded();

                                            // One step-data query is sent per row in
                                            // TestSequenceTableParams, with the row index
                                            // appended. For three rows, the indices 0, 1 and 2 are
                                            // sent, and each reply goes to getstepdata in that
                                            // order. Count is evaluated again on each pass.
                                            for (int i = 0; i < SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count(); i++)
                                            {
                                                string res3 = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.BatTestSeqStepData, i.ToString());
                                                Thread.Sleep(3);
                                                getstepdata(res3);
                                            }

                                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                                        }
                                        catch
                                        {
                                            // The exception is rethrown unchanged, so the task
                                            // faults and the continuation logs its base exception
                                            // after the finally block has cleared the indicator.
                                            throw;
                                        }
                                        finally
                                        {
                                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                                        }
                                    }).ContinueWith(t => Logger.Log(Logger.LogSeverity.Error, t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
                                }
                                else
                                {
                                    IsSequenceSelected = false;
                                }

                                // This clears the indicator on the outer path whether or not a
                                // sequence matched. The fault continuation covers exceptions
                                // thrown before this point.
                                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });

                            }).ContinueWith(t => { Logger.Log(Logger.LogSeverity.Error, t.Exception.GetBaseException().Message); WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true }); }, TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                    else
                    {
                        RadWindow.Alert(new DialogParameters { Content = "Sequence Name Cannot be Empty ", Owner = Application.Current.MainWindow });

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Delete Sequence Command
        /// </summary>
        private void OnDeleteSequenceCommand()
        {
            try
            {
                // Demo devices get the selected name as it is. Real devices get it trimmed and in
                // double quotes, matching how OnCreateNewSeqCommand sent it.
                if (SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqDelete, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name);
                }
                else
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqDelete, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name.Trim() + "\"");
                }

                // The local step table is emptied whichever device type is used, so no steps of
                // the deleted sequence remain in the editor.
                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Clear();

                // The catalog is queried on both paths. Only the real-device path below uses the
                // reply to rebuild the list.
                string res = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqCatalog);

                if (SelectedDevice.IsDemoDevice)
                {
                    // For a demo device the deleted name is removed from the local catalog
                    // directly.
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Remove(SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name);
                }
                else
                {
                    // The real-device catalog is rebuilt exactly as in OnCreateNewSeqCommand. The
                    // pieces are trimmed, and empty pieces and the "NO TEST SEQUENCE FOUND" reply
                    // are skipped. Here the rebuild runs on the calling thread, with no
                    // dispatcher.
                    string[] stringSeperators = res.Split(',');
                    if (stringSeperators.Length > 0)
                    {
                        // As in OnCreateNewSeqCommand, IsJustRead is true only around the Clear.
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Clear();
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                        foreach (string item in stringSeperators)
                        {
                            if (!string.IsNullOrEmpty(item) && item.Trim().ToLower() != "NO TEST SEQUENCE FOUND".ToLower())
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Add(item.Trim());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Delete All Sequence Command
        /// </summary>
        private void OnDeleteAllSequenceCommand()
        {
            try
            {
                // One command removes every stored sequence on the device. SequenceCatalog is not
                // refreshed in this method.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqDeleteAll, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

                // The local step table is emptied to match the device.
                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Add Delay
        /// </summary>
        private void OnAddDelay()
        {
            int selectedGridRowIndex = 0;

            if (Views.TestSequenceEditorControl.SelectedItem != null)
            {
                // The delay row goes directly below the selected row. If the selection is at index
                // 2, the new row is inserted at index 3.
                selectedGridRowIndex = SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.IndexOf(Views.TestSequenceEditorControl.SelectedItem as TestSequenceTableParams);

                TestSequenceTableParams TestSequenceParams_newSelectedItem = new TestSequenceTableParams();
                TestSequenceParams_newSelectedItem.TestProfileType = "Delay";
                // The step text is SetDelay followed by " Sec Delay", so a SetDelay of 5 gives "5
                // Sec Delay". OnSaveSequenceCommand sends no command for rows of type "Delay".
                TestSequenceParams_newSelectedItem.TestSequence = SetDelay + " Sec Delay";
                TestSequenceParams_newSelectedItem.TestLink = 0;
                TestSequenceParams_newSelectedItem.TestLoop = 0;
                // Link and loop counts start at 0 for an inserted delay.
                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Insert(selectedGridRowIndex + 1, TestSequenceParams_newSelectedItem);

                // After the refresh the new row is selected, so a second Add Delay inserts below
                // it.
                Views.TestSequenceEditorControl.Items.Refresh();
                Views.TestSequenceEditorControl.SelectedItem = TestSequenceParams_newSelectedItem;
            }
            else
            {
                TestSequenceTableParams TestSequenceParams_newSelectedItem = new TestSequenceTableParams();
                TestSequenceParams_newSelectedItem.TestProfileType = "Delay";
                TestSequenceParams_newSelectedItem.TestSequence = SetDelay + " Sec Delay";
                TestSequenceParams_newSelectedItem.TestLink = 0;
                TestSequenceParams_newSelectedItem.TestLoop = 0;
                // With no row selected, the delay row is inserted at the top of the table.
                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Insert(0, TestSequenceParams_newSelectedItem);

                Views.TestSequenceEditorControl.Items.Refresh();
                Views.TestSequenceEditorControl.SelectedItem = TestSequenceParams_newSelectedItem;
            }
        }

        /// <summary>
        /// Preview Profile
        /// </summary>
        public void OnPreviewProfile()
        {
            try
            {
                // Nothing selected sets IsPreviewProfile to true and changes nothing else. A
                // selection sets it to false and clears the previous graph points.
                TestSequenceTableParams selectedSequenceItem = Views.TestSequenceEditorControl.SelectedItem as TestSequenceTableParams;
                if (selectedSequenceItem != null)
                {
                    IsPreviewProfile = false;
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection.Clear();

                    // The row's position in the grid is used as an index into
                    // BatTestSeqProfileDataCollection. That collection must therefore hold one
                    // entry per table row, in the same order, or the lookup throws and the
                    // exception is only logged.
                    int selectedGridRowIndex = Views.TestSequenceEditorControl.Items.IndexOf(selectedSequenceItem);
                    var TestSeqProfileData = SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection[selectedGridRowIndex];

                    // The preview is filled only when the row's step name and type match the
                    // profile data at that index, ignoring case. On a mismatch the graph simply
                    // stays empty.
                    if (selectedSequenceItem.TestSequence.ToLowerInvariant() == TestSeqProfileData.ProfileName.ToLowerInvariant() && selectedSequenceItem.TestProfileType.ToLower() == TestSeqProfileData.ProfileType.ToLowerInvariant())
                    {
                        if (selectedSequenceItem.TestProfileType.ToLower() == "Charge".ToLower())
                        {
                            IsChargeMode = true;
                            PreviewCapacityHeader = "Charge To Capacity (Ah)";
                            PreviewVoltageHeader = "Charge To Voltage (V)";
                            PreviewCurrentHeader = "Charge Current (A)";
                        }
                        else
                        {
                            IsChargeMode = false;
                            PreviewCapacityHeader = "Discharge To Capacity (Ah)";
                            PreviewVoltageHeader = "Discharge To Voltage (V)";
                            PreviewCurrentHeader = "Discharge Current (A)";
                        }

                        // The title joins name, type and charge type, for example "P1 (Charge -
                        // CC)" for ProfileName "P1", ProfileType "Charge" and ChargeType "CC".
                        PreviewName = TestSeqProfileData.ProfileName + " (" + TestSeqProfileData.ProfileType + " - " + TestSeqProfileData.ChargeType + ")";
                        ProfileType = TestSeqProfileData.ProfileType;
                        ProfileName = TestSeqProfileData.ProfileName;
                        ProfileChargeType = TestSeqProfileData.ChargeType;
                        VoltageLimit = TestSeqProfileData.Voltage;
                        StopCapacity = TestSeqProfileData.Capacity;
                        StopTime = TestSeqProfileData.Time;
                        TermCurrent = TestSeqProfileData.TermCurrent;

                        // StopVolt and BatteryCurrent are parallel comma-separated lists, parsed
                        // with the invariant culture so "4.2" reads as 4.2 in every locale. For
                        // example, "4.2,4.0" and "1.5,0.5" give the points (1.5 A, 4.2 V) and (0.5
                        // A, 4.0 V).
                        string[] dataStopVoltage = TestSeqProfileData.StopVolt.Split(",");
                        string[] dataBatteryCurrent = TestSeqProfileData.BatteryCurrent.Split(",");

                        // The voltage list sets the point count. A shorter current list or an
                        // unparsable number throws, and the exception is caught and logged; points
                        // already added stay in the graph.
                        for (int i = 0; i < dataStopVoltage.Length; i++)
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection.Add(new PRofileGraphParams()
                            {
                                BatteryCurrent = Convert.ToDouble(dataBatteryCurrent[i], CultureInfo.InvariantCulture),
                                StopVoltage = Convert.ToDouble(dataStopVoltage[i], CultureInfo.InvariantCulture)
                            });
                        }
                    }
                }
                else
                {
                    IsPreviewProfile = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Preview Profile 1
        /// </summary>
        public void OnPreviewProfile_1()
        {
            try
            {
                ProfileList selectedSequenceItem = Views.ProfileCollectionTableControl1.SelectedItem as ProfileList;
                if (selectedSequenceItem != null)
                {
                    IsPreviewProfile = false;
                    SelectedDevice.Module.BatteryTestDeviceModel.ProfileGraphParamsCollection.Clear();

                    // Every entry of BatTestSeqConfigProfileDataCollection is checked, not only
                    // the first. Each entry whose name and type match the selected profile adds
                    // its points to the same graph collection.
                    foreach (var TestSeqProfileData in SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqConfigProfileDataCollection)
                    {
                        // The match ignores case on both the name and the type. The Charge branch
                        // below also sets the charge-type header, which OnPreviewProfile does not
                        // set.
                        if (selectedSequenceItem.ProfileName.ToLower() == TestSeqProfileData.ProfileName.ToLowerInvariant() && selectedSequenceItem.ProfileType.ToLower() == TestSeqProfileData.ProfileType.ToLowerInvariant())
                        {
                            if (selectedSequenceItem.ProfileType.ToLower() == "Charge".ToLower())
                            {
                                IsChargeMode = true;
                                PreviewCapacityHeader = "Charge To Capacity (Ah)";
                                PreviewVoltageHeader = "Charge To Voltage (V)";
                                PreviewCurrentHeader = "Charge Current (A)";
                                PreviewChargeTypeHeader = "Charge Type";
                            }
                            else
                            {
                                IsChargeMode = false;
                                PreviewCapacityHeader = "Discharge To Capacity (Ah)";
                                PreviewVoltageHeader = "Discharge To Voltage (V)";
                                PreviewCurrentHeader = "Discharge Current (A)";
                                PreviewChargeTypeHeader = "Discharge Type";
                            }

                            // Unlike OnPreviewProfile, the title leaves out the charge type, for
                            // example "P1 (Charge)".
                            PreviewName = TestSeqProfileData.ProfileName + " (" + TestSeqProfileData.ProfileType + ")";
                            ProfileType = TestSeqProfileData.ProfileType;
                            ProfileName = TestSeqProfileData.ProfileName;
                            ProfileChargeType = TestSeqProfileData.ChargeType;
                            VoltageLimit = TestSeqProfileData.Voltage;
                            StopCapacity = TestSeqProfileData.Capacity;
                            StopTime = TestSeqProfileData.Time;
                            TermCurrent = TestSeqProfileData.TermCurrent;

                            // The points are parsed exactly as in OnPreviewProfile. The voltage
                            // list sets the count, and a mismatch or parse error is logged.
                            string[] dataStopVoltage = TestSeqProfileData.StopVolt.Split(",");
                            string[] dataBatteryCurrent = TestSeqProfileData.BatteryCurrent.Split(",");

                            for (int i = 0; i < dataStopVoltage.Length; i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.ProfileGraphParamsCollection.Add(new PRofileGraphParams()
                                {
                                    BatteryCurrent = Convert.ToDouble(dataBatteryCurrent[i], CultureInfo.InvariantCulture),
                                    StopVoltage = Convert.ToDouble(dataStopVoltage[i], CultureInfo.InvariantCulture)
                                });
                            }
                        }
                    }
                }
                else
                {
                    IsPreviewProfile = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Add Profile To Sequence Command
        /// </summary>
        private void OnAddProfileToSeqCommand()
        {
            try
            {
                int selectedGridRowIndex = 0;

                // The limit of 10 rows is checked once, before the selected profiles are inserted.
                // Reaching 10 rows shows the alert and inserts nothing.
                if (SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count < 10)
                {
                    if (Views.ProfileCollectionTableControl1.SelectedItem != null)
                    {
                        int insertCount = 1;
                        TestSequenceTableParams TestSequenceParams_newSelectedItem = new TestSequenceTableParams();

                        foreach (ProfileList profile in Views.ProfileCollectionTableControl1.SelectedItems)
                        {
                            // IndexOf is -1 when no table row is selected, so the insertions then
                            // start at index 0. The selected row does not move during the loop,
                            // because every insertion lands below it.
                            selectedGridRowIndex = SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.IndexOf(Views.TestSequenceEditorControl1.SelectedItem as TestSequenceTableParams);

                            TestSequenceParams_newSelectedItem = new TestSequenceTableParams();
                            TestSequenceParams_newSelectedItem.TestProfileType = profile.ProfileType;
                            TestSequenceParams_newSelectedItem.TestSequence = profile.ProfileName;
                            TestSequenceParams_newSelectedItem.TestLink = 0;
                            TestSequenceParams_newSelectedItem.TestLoop = 0;
                            // Adding insertCount to the index keeps the profiles in selection
                            // order below the selected row. If row 2 is selected, three selected
                            // profiles land at indices 3, 4 and 5.
                            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Insert(selectedGridRowIndex + insertCount, TestSequenceParams_newSelectedItem);

                            insertCount += 1;
                        }

                        Views.TestSequenceEditorControl1.Items.Refresh();
                        // Only the last inserted row ends up selected.
                        Views.TestSequenceEditorControl1.SelectedItem = TestSequenceParams_newSelectedItem;
                    }
                    else
                    {
                        // With no profile selected, an empty PRofileGraphParams is put at the top
                        // of ProfileGraphParamsCollection and assigned as the editor's selected
                        // item; the step table is unchanged.
                        PRofileGraphParams ProfileGraphParamEmpty = new PRofileGraphParams();
                        SelectedDevice.Module.BatteryTestDeviceModel.ProfileGraphParamsCollection.Insert(0, ProfileGraphParamEmpty);
                        Views.TestSequenceEditorControl1.Items.Refresh();
                        Views.TestSequenceEditorControl1.SelectedItem = ProfileGraphParamEmpty;
                    }
                }
                else
                {
                    string msg = "Cannot add sequence .!" + Environment.NewLine + "Sequence Profile are limited to 10.!";
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = msg,
                        Owner = Application.Current.MainWindow,
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Remove Profile From Sequence Command
        /// </summary>
        private void OnRemoveProfileFromSeqCommand()
        {
            try
            {
                if (Views.TestSequenceEditorControl1.SelectedItem != null)
                {
                    // The selection is removed only if it is an entry of TestSequenceTableParams.
                    // A selected item of another type does nothing.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Contains(Views.TestSequenceEditorControl1.SelectedItem as TestSequenceTableParams))
                    {
                        var selectedGridRowIndex = SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.IndexOf(Views.TestSequenceEditorControl1.SelectedItem as TestSequenceTableParams);

                        // The index is taken before removal, and the row before it is selected
                        // afterwards. For the first row, the index becomes 1, so index 0, the new
                        // first row, is selected.
                        if (selectedGridRowIndex == 0)
                        {
                            selectedGridRowIndex = 1;
                        }

                        SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Remove(Views.TestSequenceEditorControl1.SelectedItem as TestSequenceTableParams);

                        // Select next
                        if (SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count > 0)
                        {
                            // Removing the row at index 3 selects the row now at index 2. The
                            // Count check skips selection when the table has become empty.
                            Views.TestSequenceEditorControl1.SelectedItem = SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[selectedGridRowIndex - 1];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        #endregion

    }
}

/*
 * Reads battery-test settings from the selected device into BatteryTestDeviceModel, then refreshes
 * the catalogues, selections and step tables behind the configuration and sequence tabs.
 * ReadSettings starts a background worker that pauses, calls ReadBatteryTestSettings and ends by
 * running OnTabChange on the dispatcher. OnTabChange and the profile-type handler then branch on
 * the selected tab or profile type. Catalogues are rebuilt synchronously on the dispatcher before
 * the device's current selection is looked up in them. The slower profile and step reads run in
 * Task.Run, between IsLoadingMessageItem messages that show and then clear the loading state.
 * Model changes made from device replies are bracketed by IsJustRead set true and then false.
 */
using System;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using Telerik.Windows.Diagrams.Core;
using System.ComponentModel;
using Telerik.Windows.Controls;
using DeviceCommunication.Logging;
using DeviceCommunication;
using DCRegen.Views.SubViews;
using DCRegen.Utility;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {
        /// <summary>
        /// Acts only for the checked item: a checked item 0 as sender refreshes the sequence view,
        /// and a checked item 1 refreshes the profile view. Texts are compared case-insensitively.
        /// An unchecked sender matches neither condition, so nothing is read for it.
        /// </summary>
        void ProfileTypes_ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var optionItem = sender as OptionItem;
            var SelectedType = optionItem.Text;

            if (ProfileTypes[0].IsChecked && SelectedType.ToLower() == ProfileTypes[0].Text.ToLower())
            {
                ConfigProfileName = "Sequence";
                // Invoke runs synchronously, so SequenceCatalog is fully rebuilt on the dispatcher
                // thread before the selected sequence is looked up in it below.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var catalogue = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqCatalog);
                    // This return leaves only the delegate. The selected-sequence read below still
                    // runs, against an empty catalogue.
                    if (catalogue.ToLowerInvariant().Contains("No curves Found".ToLowerInvariant()))
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Clear();
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                        return;
                    }
                    // Example: a reply "SeqA, SeqB,,NO TEST SEQUENCE FOUND" splits into four
                    // parts. The empty part and the placeholder are skipped and the rest are
                    // trimmed, leaving SeqA and SeqB. Split always yields at least one part, so
                    // the branch below runs for any reply.
                    var seqList = catalogue.Split(',');
                    if (seqList.Length > 0)
                    {
                        // Clearing is bracketed by IsJustRead on SelectedSequence, marking any
                        // change it causes to the selection as part of a device read.
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Clear();
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                        foreach (var item in seqList)
                        {
                            if (!string.IsNullOrEmpty(item) && item.Trim().ToLower() != "NO TEST SEQUENCE FOUND".ToLower())
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Add(item.Trim());
                            }
                        }
                    }
                });

                // A reply containing "Sequence Not Selected" stops here with IsSequenceSelected
                // false. SelectedSequence.Name keeps its previous value and no step data is
                // loaded.
                var selectedSeq = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqSelect);
                if (selectedSeq.ToLower().Contains("Sequence Not Selected".ToLower()))
                {
                    IsSequenceSelected = false;
                    return;
                }
                // A catalogue entry is chosen if it equals the device reply, with case and
                // surrounding quotes ignored.
                var seqActive = SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.FirstOrDefault(x => string.Equals(x.Trim('"'), selectedSeq.Trim().Trim('"'), StringComparison.OrdinalIgnoreCase));
                if (seqActive != null)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = seqActive;
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                }
                else
                {
                    // When the device's sequence is not in the catalogue, the first catalogue
                    // entry is shown instead, or null when the catalogue is empty.
                    // IsSequenceSelected is still set true below.
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.FirstOrDefault();
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                }
                IsSequenceSelected = true;
                // The step reads run off the UI thread. The finally block sends IsLoading false
                // again, so the loading state is also cleared when a read throws. The rethrown
                // exception is stored in the returned task, which is not awaited here.
                Task.Run(() =>
                {
                    try
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                        Thread.Sleep(300);
                        // Old step data is cleared and the table is rebuilt from the selected
                        // sequence. Then one step query is sent per table row with the row index
                        // appended: with three rows the indexes are "0", "1" and "2", and each
                        // reply goes to getstepdata in that order.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection.Clear();
                        sequenceProile_Loaded();
                        // Count() is taken after sequenceProile_Loaded has replaced
                        // TestSequenceTableParams, so the loop follows the new table.
                        for (int i = 0; i < SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count(); i++)
                        {
                            var tmp = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.BatTestSeqStepData, i.ToString());
                            Thread.Sleep(3);
                            getstepdata(tmp);
                        }
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });


            }
            else if (ProfileTypes[1].IsChecked && SelectedType.ToLower() == ProfileTypes[1].Text.ToLower())
            {
                // The device's profile type picks the charge or discharge mode before
                // getBatteryModeData loads that type's catalogue and selection.
                ConfigProfileName = "Profiles";
                var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileType);
                // The demo device answers with a number: "1" becomes Discharge and any other
                // reply, "0" included, becomes Charge. A real device's reply is matched as text.
                if (SelectedDevice.IsDemoDevice)
                {
                    if (res == "1")
                    {
                        res = BatteryTestOperatingModeEnum.Discharge.ToString();
                    }
                    else
                    {
                        res = BatteryTestOperatingModeEnum.Charge.ToString();
                    }

                }

                // The outgoing mode and every listed mode carry IsJustRead while the mode is
                // reassigned. The flags are cleared on the list first and then on the new current
                // mode, which is one of the listed modes or, when nothing matched, the old one.
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead = true;
                // Matching is by containment, and the name Discharge also contains "charge". A
                // reply of Charge therefore selects whichever of the Charge and Discharge modes
                // comes first in SequenceBatteryTestModes.
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestModes.ForEach(x => { x.IsJustRead = true; });
                // When no mode name contains the reply, the current mode is kept.
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode = SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestModes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant().Contains(res.ToLowerInvariant())) ?? SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode;
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestModes.ForEach(x => { x.IsJustRead = false; });

                SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead = false;

                // getBatteryModeData reads the mode assigned above, so that assignment has to
                // happen before this task starts. The finally block clears IsJustRead on the
                // current mode again and clears the loading state even when the read throws.
                Task.Run(() =>
                {
                    try
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                        Thread.Sleep(300);
                        getBatteryModeData();
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead = false;
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            }
        }

        /// <summary>
        /// BackgroundWorker raises this after DoWork returns or throws, so the loading state set by
        /// ReadSettings is cleared in both cases. OnTabChange has already returned by then, though
        /// tasks it started may still be running.
        /// </summary>
        private void ReadSequenceSettingsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            {
                IsLoading = false,
                CanDemoDeviceLoad = true
            });
        }

        /// <summary>
        /// Runs on a worker thread: a 500 ms pause, then the full read. Its dispatcher calls block
        /// this thread until the UI thread has run them.
        /// </summary>
        private void ReadSequenceSettingsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(500);
            ReadBatteryTestSettings();
        }

        /// <summary>
        /// Ignored while a read is in progress, since RunWorkerAsync throws
        /// InvalidOperationException on a busy worker. The loading state is shown here and cleared
        /// in ReadSequenceSettingsWorker_RunWorkerCompleted.
        /// </summary>
        public void ReadSettings()
        {
            if (!readSequenceSettingsWorker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
                {
                    IsLoading = true,
                    CanDemoDeviceLoad = false
                });
                readSequenceSettingsWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Ratings are read first because the voltage and current ranges set near the end use them
        /// as maxima. The method then sets the operating mode, rebuilds the battery-config
        /// catalogue, reads the selected config's limits, sets ranges, starts SequenceTimer and
        /// ends in OnTabChange.
        /// </summary>
        private void ReadBatteryTestSettings()
        {
            SelectedDevice.Module.Rating.Volt = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
            SelectedDevice.Module.Rating.Curr = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);

            var operatingMode = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestOperatingMode);

            // A reply of "0" or "Standard" (any case) makes the device switch to mode 1, written
            // as the set command followed by " 1", and the mode is read back. Any other mode is
            // left as the device has it, and BatteryTestOperatingType is not updated.
            if (operatingMode == "0" || operatingMode.ToLowerInvariant() == "Standard".ToLowerInvariant())
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand
                   (CommandNames.BatteryTestOperatingMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
                var operatingModeNew = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestOperatingMode);
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = true;

                // A real device's read-back text is matched by containment against the
                // operating-type names. The demo device answers "1", which is first turned into
                // "Sequence". A reply that matches no name assigns null.
                if (!SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(operatingModeNew.ToLowerInvariant()));
                }
                else
                {
                    if (operatingModeNew == "1")
                    {
                        operatingModeNew = "Sequence";
                    }

                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(operatingModeNew.ToLowerInvariant()));
                }
            }
            else
            {
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = true;
            }

            // The config catalogue is rebuilt on the dispatcher thread like the sequence
            // catalogue: empty parts and the placeholder entry are dropped and the rest trimmed.
            // Invoke is synchronous, so the lookup below sees the finished list.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigCat);
                var batteryTestConfigCat = res.Split(',');
                if (batteryTestConfigCat.Length > 0)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Clear();
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;
                    foreach (var item in batteryTestConfigCat)
                    {
                        if (!string.IsNullOrEmpty(item) && item.Trim().ToLower() != "NO Battery Configs FOUND".ToLower())
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Add(item.Trim());
                        }
                    }
                }
            });

            // The not-selected reply is compared whole, not by containment. Any other reply picks
            // the first catalogue entry that contains it: with a reply "Cfg1" and a catalogue of
            // Cfg10 then Cfg1, Cfg10 is chosen. If no entry contains it, Name becomes null while
            // IsProfileSelected is still set true.
            var battProfile = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigSelect);
            if (battProfile.ToLowerInvariant() == "Battery Config Not Selected".ToLowerInvariant())
            {
                SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = false;
            }
            else
            {
                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;
                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant().Contains(battProfile.ToLowerInvariant()));
                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;
                SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = true;

            }

            // The selected config's voltage, current and capacity limits are read only while a
            // config is selected; otherwise the previous values stay. Each Value is written with
            // IsJustRead set on its item.
            if (SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected)
            {
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead = true;
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead = true;
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead = true;
                SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);
                SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead = true;
                SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);
                SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead = true;
                SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);


            }

            // The capacity bounds are read whether or not a config is selected. Together with the
            // ratings read at the start they set the allowed ranges: voltage limits from 0 to the
            // rated voltage, termination current from 0 to the rated current, and charge and
            // discharge capacity limits between the two bounds.
            var capLimitMin = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimitMin);
            var capLimitMax = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimitMax);

            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.MaxValue = SelectedDevice.Module.Rating.Volt;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.MinValue = 0;

            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.MaxValue = SelectedDevice.Module.Rating.Curr;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.MinValue = 0;

            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.MaxValue = capLimitMax;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.MinValue = capLimitMin;

            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.MaxValue = SelectedDevice.Module.Rating.Volt;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.MinValue = 0;

            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.MaxValue = capLimitMax;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.MinValue = capLimitMin;

            // The timer is started once; later reads leave a running timer alone.
            if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.IsEnabled)
            {
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Start();
            }

            // Invoke blocks the worker until OnTabChange returns, so the completion handler clears
            // the loading state only after it. The Task.Run work that OnTabChange starts sends its
            // own loading messages.
            Application.Current.Dispatcher.Invoke(() =>
            {
                OnTabChange();
            });
        }

        /// <summary>
        /// Refreshes the data for the selected tab. The Configuration tab reloads the profile mode
        /// and, in a task, its catalogue and selection, then returns. The sequence tabs rebuild the
        /// sequence catalogue and selection and load profile previews or step data in a task; the
        /// execution tab also reads load states and initial capacity. Only exceptions thrown on the
        /// calling thread reach the catch below; those inside the Task.Run bodies stay in their
        /// tasks.
        /// </summary>
        public void OnTabChange()
        {
            try
            {
                if (Views.Configuration.IsSelected)
                {
                    var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileType);
                    // Same numeric mapping for the demo device as in the profile branch of
                    // ProfileTypes_ItemPropertyChanged.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        if (res == "1")
                        {
                            res = BatteryTestOperatingModeEnum.Discharge.ToString();
                        }
                        else
                        {
                            res = BatteryTestOperatingModeEnum.Charge.ToString();
                        }

                    }

                    // Same containment match and IsJustRead bracketing as in the profile branch of
                    // ProfileTypes_ItemPropertyChanged.
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestModes.ForEach(x => { x.IsJustRead = true; });
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode = SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestModes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant().Contains(res.ToLowerInvariant()));
                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestModes.ForEach(x => { x.IsJustRead = false; });

                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead = false;

                    Task.Run(() =>
                    {
                        try
                        {
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                            Thread.Sleep(300);
                            getBatteryModeData();
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.IsJustRead = false;
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                        }
                    });
                    // While the Configuration tab is shown, the sequence catalogue and execution
                    // state are not read.
                    return;
                }

                // When neither sequence tab is selected, SeqConfigSelected keeps the value from
                // the last call, and that value picks the branch in the task below.
                if (Views.SequenceConfiguration.IsSelected)
                {
                    SeqConfigSelected = true;
                }
                else if (Views.SequenceExecution.IsSelected)
                {
                    SeqConfigSelected = false;
                }
                // Same synchronous catalogue rebuild as in ProfileTypes_ItemPropertyChanged. The
                // return inside only leaves the delegate, so the selection read below still runs.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var catalogue = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqCatalog);
                    if (catalogue.ToLowerInvariant().Contains("No curves Found".ToLowerInvariant()))
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Clear();
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                        return;
                    }
                    var seqList = catalogue.Split(',');
                    if (seqList.Length > 0)
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Clear();
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                        foreach (var item in seqList)
                        {
                            if (!string.IsNullOrEmpty(item) && item.Trim().ToLower() != "NO TEST SEQUENCE FOUND".ToLower())
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.Add(item.Trim());
                            }
                        }
                    }
                });

                var selectedSeq = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqSelect);
                if (selectedSeq.ToLower().Contains("Sequence Not Selected".ToLower()))
                {
                    IsSequenceSelected = false;
                    // Without a selected sequence, only the profile previews are loaded. The
                    // return below also skips the execution-tab reads of load state and initial
                    // capacity.
                    Task.Run(() =>
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                        try
                        {
                            LoadBatteryProfileData();
                        }
                        finally
                        {
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                        }
                    });
                    return;
                }
                else
                {
                    // Exact match ignoring case and surrounding quotes, with the first catalogue
                    // entry, or null, as fallback.
                    var seqActive = SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.FirstOrDefault(x => string.Equals(x.Trim('"'), selectedSeq.Trim().Trim('"'), StringComparison.OrdinalIgnoreCase));
                    if (seqActive != null)
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = seqActive;
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                    }
                    else
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = SelectedDevice.Module.BatteryTestDeviceModel.SequenceCatalog.FirstOrDefault();
                        SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
                    }

                    IsSequenceSelected = true;
                    Task.Run(() =>
                    {
                        try
                        {
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                            Thread.Sleep(100);
                            // The sequence configuration tab and the demo device both reload the
                            // profile previews and the step table. The execution tab on a real
                            // device instead clears the step data and queries each row's step, as
                            // the profile-type handler does.
                            if (SeqConfigSelected)
                            {
                                LoadBatteryProfileData();
                                sequenceProile_Loaded();
                            }
                            else
                            {

                                if (SelectedDevice.IsDemoDevice)
                                {
                                    LoadBatteryProfileData();
                                    sequenceProile_Loaded();
                                }
                                else
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection.Clear();
                                    sequenceProile_Loaded();
                                    for (int i = 0; i < SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count(); i++)
                                    {
                                        var tmp = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.BatTestSeqStepData, i.ToString());
                                        Thread.Sleep(3);
                                        getstepdata(tmp);
                                    }
                                }
                            }

                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                        }
                    });


                    // These reads run as soon as the task above is started, not after it ends.
                    // They can therefore reach the device while the task is still sending its own
                    // commands.
                    if (Views.SequenceExecution.IsSelected)
                    {
                        // The demo device reports load state as "1" and a real device as "loaded".
                        // The comparison ignores case but not surrounding spaces, and any other
                        // reply counts as not loaded. The sequence load state below follows the
                        // same rule.
                        var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigLoad);
                        bool loaded = false;
                        if (SelectedDevice.IsDemoDevice)
                        {
                            loaded = res.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                        }
                        else
                        {
                            loaded = res.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                        }
                        SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded = loaded;

                        var res1 = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqLoad);
                        bool loaded1;
                        if (SelectedDevice.IsDemoDevice)
                        {
                            loaded1 = res1.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                        }
                        else
                        {
                            loaded1 = res1.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                        }
                        SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded = loaded1;

                        // The initial capacity may range from 0 to the capacity limit last read by
                        // ReadBatteryTestSettings. The range is set before the read value is
                        // assigned.
                        SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.MinValue = 0;
                        SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.MaxValue = SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value;
                        SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryInitialCapacity);
                        SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.IsJustRead = false;
                    }
                }
            }
            catch (Exception ex)
            {

                // Only the message is logged. The exception is not rethrown, so the caller
                // continues.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }

        }

        /// <summary>
        /// Loads the Configuration tab for the current profile type. A real device's catalogue of
        /// that type is read again; the demo device keeps the catalogue built as profiles are
        /// created. The profile the device has selected is then looked up in it and, when found,
        /// selected as the user would, so the selection handler reads its limits and points.
        /// </summary>
        private void getBatteryModeData()
        {
            // Any mode other than Charge works on the discharge catalogue and the discharge
            // selection.
            bool isCharge = SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.ModeEnum == BatteryTestOperatingModeEnum.Charge;
            var catalogue = isCharge ? SelectedDevice.Module.BatteryTestDeviceModel.ChargeProfileCatalog : SelectedDevice.Module.BatteryTestDeviceModel.DischargeProfileCatalog;
            var selectedProfile = isCharge ? SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile : SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile;

            if (!SelectedDevice.IsDemoDevice)
            {
                // The device is queried off the UI thread, and the catalogue is then changed on
                // the dispatcher. Empty parts are skipped and the rest trimmed.
                var profiles = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileCatalog).Split(',');
                Application.Current.Dispatcher.Invoke(() =>
                {
                    selectedProfile.IsJustRead = true;
                    catalogue.Clear();
                    selectedProfile.IsJustRead = false;
                    foreach (var item in profiles)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            catalogue.Add(item.Trim());
                        }
                    }
                });
            }

            var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestProfileSelect);
            // The reply is trimmed and compared whole, ignoring case, with each catalogue entry.
            // Name is set without IsJustRead, as the summary describes.
            var matchedProfile = catalogue.FirstOrDefault(x => x.ToLowerInvariant() == res.Trim().ToLowerInvariant());
            if (matchedProfile != null)
            {
                selectedProfile.Name = matchedProfile;
            }
            else
            {
                // With no match, the previous profile name stays and only IsSeqProfileSelected
                // changes; nothing in this method sets it true.
                IsSeqProfileSelected = false;
            }
        }

        /// <summary>
        /// Lists every charge and discharge profile for the sequence configuration tab and reads
        /// each one's limits and points for its preview. Each profile is selected on the device to
        /// be read; the Configuration tab's profile type and profile are selected again afterwards.
        /// </summary>
        private void LoadBatteryProfileData()
        {
            // Both lists are built locally and assigned to the model at the end, so the model's
            // collections are replaced only after every profile has been read.
            var profileCollection = new ObservableCollectionEx<ProfileList>();
            var profileDataCollection = new ObservableCollectionEx<ProfileData>();

            // Charge profiles are listed before discharge profiles, with blank entries skipped and
            // names trimmed. A name present in both catalogues therefore appears twice, once per
            // type.
            GetCatalogList_FromDevice(CommandNames.BatteryChargeProfCatalog).ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x.Trim()))
                {
                    profileCollection.Add(new ProfileList() { ProfileName = x.Trim(), ProfileType = "Charge" });
                }
            });
            GetCatalogList_FromDevice(CommandNames.BatteryDischarProfCatalog).ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x.Trim()))
                {
                    profileCollection.Add(new ProfileList() { ProfileName = x.Trim(), ProfileType = "Discharge" });
                }
            });

            foreach (var profile in profileCollection)
            {
                bool isCharge = profile.ProfileType == "Charge";
                // For each profile, its type is written (0 for charge, 1 for discharge) and its
                // name selected before the reads below, which return the selected profile's
                // values.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (isCharge ? 0 : 1).ToString());
                SelectProfileOnDevice(profile.ProfileName);

                // ChargeType starts as "CC" and stays so for every discharge profile.
                var profileData = new ProfileData() { ProfileName = profile.ProfileName, ProfileType = profile.ProfileType, ChargeType = "CC" };
                if (isCharge)
                {
                    profileData.Voltage = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeVoltageLimit);
                    profileData.Capacity = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopCapacity);
                    profileData.Time = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeStopTime);
                    profileData.TermCurrent = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileChargeTerminationCurrent);
                    // "1", "1 - CC/CV" or "CCCV" mean CC/CV; anything else is CC.
                    var chargeType = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileChargeType);
                    // Example: "0 - CC" gives "0" before the dash and has no "CV", so it stays CC.
                    if (chargeType.Split("-")[0].Trim() == "1" || chargeType.ToUpperInvariant().Contains("CV"))
                    {
                        profileData.ChargeType = "CC/CV";
                    }
                    // Double quotes are stripped from the point lists; the rest of each reply is
                    // kept as text.
                    profileData.StopVolt = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileChargeStopVoltPoints).Replace("\"", "");
                    profileData.BatteryCurrent = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileChargeCurrPoints).Replace("\"", "");
                }
                else
                {
                    profileData.Voltage = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeVoltageLimit);
                    profileData.Capacity = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopCapacity);
                    profileData.Time = ReadValue.ReadDouble(SelectedDevice, CommandNames.BattTestProfileDischargeStopTime);
                    profileData.StopVolt = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileDischargeStopVoltPoints).Replace("\"", "");
                    profileData.BatteryCurrent = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileDischargeCurrPoints).Replace("\"", "");
                }
                profileDataCollection.Add(profileData);
            }

            // Afterwards the device is set back to the Configuration tab's mode, written as
            // ModeEnum's integer value, and to that mode's selected profile. With no profile name,
            // the device keeps the last profile selected in the loop.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.ModeEnum).ToString());
            var configurationProfile = SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.ModeEnum == BatteryTestOperatingModeEnum.Charge ?
                SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name : SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name;
            if (!string.IsNullOrEmpty(configurationProfile))
            {
                SelectProfileOnDevice(configurationProfile);
            }

            SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection = profileCollection;
            SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqConfigProfileDataCollection = profileDataCollection;
        }

        /// <summary>
        /// Selects a profile on the device: the demo device takes the name bare, a real device
        /// trimmed and in double quotes.
        /// </summary>
        private void SelectProfileOnDevice(string name)
        {
            if (SelectedDevice.IsDemoDevice)
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + name);
            }
            else
            {
                // Example: " P1 " is sent as P1 inside double quotes, after the set command and a
                // space.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + name.Trim() + "\"");
            }
        }

        /// <summary>
        /// Reads the steps of the selected sequence and rebuilds the sequence table. Each step is
        /// typed Charge or Discharge by the catalogue that holds its name; empty names are skipped.
        /// </summary>
        private void sequenceProile_Loaded()
        {
            // Both catalogues are read before the steps so that each step name can be given a
            // type.
            var chargeProfiles = GetCatalogList_FromDevice(CommandNames.BatteryChargeProfCatalog);
            var dischargeProfiles = GetCatalogList_FromDevice(CommandNames.BatteryDischarProfCatalog);

            // Called before the loop, which reads TestSeqPoints.
            LoadSequenceDataPoints();

            var testSequenceTableParams = new ObservableCollectionEx<TestSequenceTableParams>();
            foreach (var step in TestSeqPoints)
            {
                if (!string.IsNullOrEmpty(step.Trim()))
                {
                    string profileType = string.Empty;
                    // Names are compared trimmed and case-insensitively, with the charge catalogue
                    // checked first. A name in both catalogues is typed Charge, and a name in
                    // neither gets an empty type but is still added.
                    if (chargeProfiles.Any(x => x.Trim().ToLower() == step.Trim().ToLower()))
                    {
                        profileType = "Charge";
                    }
                    else if (dischargeProfiles.Any(x => x.Trim().ToLower() == step.Trim().ToLower()))
                    {
                        profileType = "Discharge";
                    }

                    // Link and loop start at 0 for every row.
                    testSequenceTableParams.Add(new TestSequenceTableParams()
                    {
                        TestProfileType = profileType,
                        TestSequence = step.Trim(),
                        TestLink = 0,
                        TestLoop = 0
                    });
                }
            }
            // The whole table is replaced; callers use its row count for the step-data queries.
            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams = testSequenceTableParams;
        }

    }
}

/*
 * Edits the battery-test settings of one instrument. It reads the profile catalogue, the selected
 * profile, the five limit values and their ranges, and writes each limit the user changes back as
 * a command. Construction hooks five limit handlers onto the device's shared battery-test model,
 * replacing those of any earlier view model for the same model. The IsJustRead flag on each value
 * is the state all parts share: raised, a change counts as a read and is not written; lowered, it
 * is a user edit that is written and then read back. Add and delete commands re-read the catalogue
 * afterwards on a pool thread, with loading messages sent around the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using DeviceCommunication;
using System.Globalization;
using DeviceCommunication.Logging;
using Telerik.Windows.Controls;
using System.IO.Compression;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;

namespace DCRegen.ViewModel
{
    public class BatTestConfigViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;

        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }

        /// <summary>
        /// Runs ReadBatSettings off the calling thread for ReadSettings; its completion sends the
        /// message that ends the loading state.
        /// </summary>
        BackgroundWorker readSettingsworker = new BackgroundWorker();

        /// <summary>
        /// Maps each shared battery-test model to the view model whose handlers are attached to it;
        /// weak keys let an entry vanish when its model is collected, so the table keeps no model
        /// alive.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, BatTestConfigViewModel> _deviceOwners = new System.Runtime.CompilerServices.ConditionalWeakTable<object, BatTestConfigViewModel>();

        /// <summary>
        /// Helper for every instrument query here; each ReadDouble or ReadString returns the reply
        /// directly, so the calling thread waits for it.
        /// </summary>
        ReadValue ReadValue = new ReadValue();

        public ProductSimulationParameters DeviceParam { get; set; }
        public RelayCommand SaveProfileCommand { get; set; }
        public RelayCommand DeleteProfileCommand { get; set; }
        public RelayCommand DeleteAllProfileCommand { get; set; }
        public RelayCommand CreateNewProfileCommand { get; set; }

        public RelayCommand LoadBatTestProfileCommand { get; set; }

        public BatTestConfigViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;

            // Read once from the communication layer when the view model is built and not
            // refreshed afterwards.
            DeviceParam = SelectedDevice.CommunicationService.communication.GetSimParameters();

            readSettingsworker.DoWork += ReadResettingsworker_DoWork;
            readSettingsworker.RunWorkerCompleted += ReadResettingsworker_RunWorkerCompleted;

            // None of these commands has a can-execute check, so any guard lives inside the method
            // it calls.
            SaveProfileCommand = new RelayCommand(() => OnSaveProfileCommand());

            DeleteProfileCommand = new RelayCommand(() => OnDeleteProfileCommand());

            DeleteAllProfileCommand = new RelayCommand(() => OnDeleteAllProfileCommand());

            CreateNewProfileCommand = new RelayCommand(() => OnCreateNewProfileCommand());

            LoadBatTestProfileCommand = new RelayCommand(() => OnLoadBatTestProfile());

            // The view model built last for a device owns its handlers; an earlier one's are
            // removed, so a single edit is not written to the instrument twice.
            BatTestConfigViewModel previousOwner;
            // With no earlier owner, previousOwner is this instance, whose handlers are not
            // attached yet, so the removals below detach nothing.
            if (!_deviceOwners.TryGetValue(SelectedDevice.Module.BatteryTestDeviceModel, out previousOwner))
            {
                previousOwner = this;
            }
            // ConditionalWeakTable.Add throws when the key is already present, so any old entry is
            // removed first; Remove on a missing key only returns false.
            _deviceOwners.Remove(SelectedDevice.Module.BatteryTestDeviceModel);
            _deviceOwners.Add(SelectedDevice.Module.BatteryTestDeviceModel, this);
            // Detaching goes through the earlier instance's delegates, because an event handler is
            // removed only by the same target and method that were added.
            SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.PropertyChanged -= previousOwner.BatVoltageMin_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.PropertyChanged -= previousOwner.BatVoltageMax_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.PropertyChanged -= previousOwner.BatChargeCurrLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.PropertyChanged -= previousOwner.BatDischargeCurrLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.PropertyChanged -= previousOwner.BatCapacityLimit_PropertyChanged;

            // From here a Value change on any of the five limits reaches this instance's handlers
            // only.
            SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.PropertyChanged += BatVoltageMin_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.PropertyChanged += BatVoltageMax_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.PropertyChanged += BatChargeCurrLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.PropertyChanged += BatDischargeCurrLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.PropertyChanged += BatCapacityLimit_PropertyChanged;
        }

        /// <summary>
        /// DoWork ends as soon as ReadBatSettings has started its task, so this message follows the
        /// one from ReadSettings quickly; the task sends its own pair around the reads.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
        }

        private void ReadResettingsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadBatSettings();
        }

        public void ReadSettings()
        {
            // Calls made while the worker runs are dropped, not queued; the loading message goes
            // out before the worker starts.
            if (!readSettingsworker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                readSettingsworker.RunWorkerAsync();
            }

        }
        /// <summary>
        /// Returns at once; the reads run on a pool thread, which logs its own failure and always
        /// clears the loading state.
        /// </summary>
        public void ReadBatSettings()
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });

                        // Ratings are read first because they set the upper ends of the limit
                        // ranges filled in at the end of this task.
                        SelectedDevice.Module.Rating.Volt = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
                        SelectedDevice.Module.Rating.Curr = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);

                        // The catalogue is read and the bound list rebuilt inside one synchronous
                        // Invoke, so the pool thread waits and the list changes only on the UI
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            //Battery Load Profiles
                            string[] res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigCat).Split(',');

                            // Split returns at least one element for any string, so the list is
                            // cleared whenever a reply arrives; a reply of only commas or the
                            // no-configs text leaves it empty.
                            if (res.Length != 0)
                            {
                                // The flag is raised only around Clear, so the selection sees the
                                // clearing as part of a read, and it is lowered before entries are
                                // added.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;

                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Clear();

                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;

                                foreach (string val in res)
                                {
                                    // Entries are trimmed before they are stored: a reply "A, B"
                                    // yields "A" and "B".
                                    if (!string.IsNullOrEmpty(val) && val.Trim().ToLower() != "NO Battery Configs FOUND".ToLower())
                                    {
                                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Add(val.Trim());
                                    }
                                }
                            }
                        });

                        // This reply and everything after it are handled on the pool thread,
                        // outside the dispatcher call.
                        string res1 = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigSelect);

                        // Compared case-insensitively; any other reply is taken as the selected
                        // profile's name.
                        if (res1.ToLowerInvariant() == "Battery Config Not Selected".ToLowerInvariant())
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = false;
                        }
                        else
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;

                            // Picks the first catalogue entry that contains the reply, ignoring
                            // case: reply "pack" selects "Pack A" if it is listed before "Pack B".
                            // If no entry contains it, Name becomes null while IsProfileSelected
                            // is still set to true below.
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant().Contains(res1.ToLowerInvariant()));

                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;

                            SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = true;

                            // Loads the five limit values of the selected profile with handler
                            // writes suppressed.
                            ReadBatTestConfig();
                        }


                        //Battery Limits
                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.MaxValue = SelectedDevice.Module.Rating.Volt;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.MinValue = 0.0;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.MaxValue = SelectedDevice.Module.Rating.Volt;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.MinValue = 0.0;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.MaxValue = SelectedDevice.Module.Rating.Curr;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.MinValue = 0.0;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.MaxValue = 0.0;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.MinValue = -SelectedDevice.Module.Rating.Curr;

                        // Capacity bounds do not come from the ratings; they are read from the
                        // instrument, maximum first.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimitMax);

                        SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimitMin);

                    }
                    catch (Exception ex)
                    {
                        // A failing read stops the rest of this block; values already assigned
                        // stay, and only the message is logged.
                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                    }
                    finally
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }


        /// <summary>
        /// Raises all five flags so the value assignments in ReadBatTestConfig reach the handlers
        /// as reads and are not written back.
        /// </summary>
        private void UpdateIsJustRead()
        {
            SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead = true;

            SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead = true;

            SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead = true;

            SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead = true;

            SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead = true;
        }

        /// <summary>
        /// Precondition: a profile is selected on the instrument. Each handler clears its own
        /// IsJustRead after the value changes; a value that does not change raises no event, so
        /// every flag is cleared at the end, and the next user edit of that limit is written.
        /// </summary>
        private void ReadBatTestConfig()
        {
            UpdateIsJustRead();
            try
            {
                // Each assignment that changes a value fires its handler synchronously; the
                // handler sees the raised flag, writes nothing and lowers it.
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);

                SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);

                SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);

                SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);
            }
            finally
            {
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead = false;
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead = false;
                SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead = false;
                SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead = false;
                SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead = false;
            }
        }

        /// <summary>
        /// Shared pattern of all five handlers: a user edit is sent as the command, a space and the
        /// value, then the instrument's stored value is read back into the property.
        /// </summary>
        private void BatVoltageMin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes lead to instrument traffic; events for any other property name
            // are ignored.
            if (e.PropertyName == "Value")
            {
                // A raised flag means the new value came from a read, so nothing is written.
                if (!SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead)
                {
                    try
                    {
                        // InvariantCulture fixes the decimal point: 3.5 is sent as "3.5" even
                        // where the system culture would format "3,5".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryVoltMin, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value.ToString(CultureInfo.InvariantCulture));

                        // Raised before the read-back so that assignment, if it changes the value,
                        // re-enters this handler as a read and is not written again; if the
                        // instrument holds 60 after 65 was typed, 60 replaces the shown value.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead = true;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMin);
                    }
                    catch (Exception ex)
                    {
                        // After a failed write or read the typed value stays in the property;
                        // nothing restores it from the instrument.
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + ex.Message);
                    }
                }

                // Lowered whether or not a write happened; when the read-back changed the value,
                // the nested call has already lowered it and this repeats that.
                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.IsJustRead = false;
            }

        }

        /// <summary>
        /// Same write-then-read-back sequence as the minimum-voltage handler, for the maximum
        /// voltage.
        /// </summary>
        private void BatVoltageMax_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryVoltMax, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead = true;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryVoltMax);

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + ex.Message);
                    }
                }

                SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same sequence for the charge current limit, whose range runs from 0 up to the current
        /// rating.
        /// </summary>
        private void BatChargeCurrLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryChargeCurrLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead = true;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurrLimit);

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + ex.Message);
                    }
                }

                SelectedDevice.Module.BatteryTestDeviceModel.BatChargeCurrLimit.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same sequence for the discharge limit; its values are 0 or below and are sent with their
        /// minus sign, for example "-12.5".
        /// </summary>
        private void BatDischargeCurrLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryDischarCurrLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead = true;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarCurrLimit);

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + ex.Message);
                    }
                }

                SelectedDevice.Module.BatteryTestDeviceModel.BatDischargeCurrLimit.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same sequence for the capacity limit, whose range comes from the instrument rather than
        /// the ratings.
        /// </summary>
        private void BatCapacityLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryCapacityLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value.ToString(CultureInfo.InvariantCulture));

                        SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead = true;

                        SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryCapacityLimit);

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.IsJustRead = false;
            }
        }

        /// <summary>
        /// Sends the load command with the fixed argument 1; nothing is re-read here, so the shown
        /// values change only on a later read.
        /// </summary>
        private void OnLoadBatTestProfile()
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 1");
        }

        /// <summary>
        /// Sends the save command with no argument; no profile name is passed.
        /// </summary>
        private void OnSaveProfileCommand()
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

        }

        private void OnDeleteProfileCommand()
        {
            try
            {
                // Without a selected name nothing happens: no dialog and no message.
                if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name != null)
                {
                    // Invoke with Send priority shows the dialog on the UI thread even when called
                    // from another thread; the answer arrives through Closed, not as a return
                    // value.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DialogParameters radConfirmDeleteProfile = new DialogParameters
                        {
                            Content = $"{"Do you really want to delete selected battery profile"}",
                            OkButtonContent = "Yes",
                            CancelButtonContent = "No"
                        };

                        radConfirmDeleteProfile.Closed += OnDeleteProfileConfirmationWindowClosed;
                        radConfirmDeleteProfile.Owner = Application.Current.MainWindow;
                        RadWindow.Confirm(radConfirmDeleteProfile);
                    }, DispatcherPriority.Send);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, ex.Message);
            }
        }

        private void OnDeleteProfileConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            try
            {
                // DialogResult is null when the dialog closes without a choice; GetValueOrDefault
                // treats that as No.
                if (e.DialogResult.GetValueOrDefault())
                {
                    // Demo devices take the name bare; real instruments get it in double quotes,
                    // so a name with spaces such as "Pack 1" stays one argument.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigDelete, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name);
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigDelete, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name + "\"");
                    }

                    // Refreshes catalogue and selection after the delete; the call returns at once
                    // and the refresh runs on a pool thread.
                    ReadBatSettings();

                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, ex.Message);
            }
        }

        private void OnDeleteAllProfileCommand()
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigDeleteAll, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

            // Re-reads the now-cleared catalogue the same way as after a single delete.
            ReadBatSettings();
        }

        private void OnCreateNewProfileCommand()
        {
            // Counts the list as last read: with 15 or more entries shown, creation stops here and
            // no name is sent.
            if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Count() >= 15)
            {
                RadWindow.Alert(new DialogParameters
                {
                    Content = $"{"Curve List exceed the limit, Please delete a Profile to add further."}",
                    Owner = Application.Current.MainWindow
                });

                return;
            }

            if (!string.IsNullOrEmpty(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText))
            {
                // Allows only ASCII letters, digits and whitespace: "Pack 1" passes, while
                // "Pack-1" or "Pack_1" is rejected.
                Regex regex = new Regex("[^a-zA-Z0-9\\s]");

                if (regex.IsMatch(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.ToString()))
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = $"{"Special Charecters are not allowed "}",
                        Owner = Application.Current.MainWindow
                    });
                }
                else
                {

                    // Commands and reads run on a pool thread; every change to the bound list is
                    // passed through Dispatcher.Invoke.
                    Task.Run(() =>
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });


                        // Demo devices get the name bare and no save; real instruments get it
                        // quoted and then a save command.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.Trim());
                        }
                        else
                        {
                            // The name NONE, in any letter case, is not sent to a real instrument;
                            // the catalogue is still re-read below.
                            if (SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.Trim().ToUpper() != "NONE")
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigAdd, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.Trim() + "\"");
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                            }
                        }

                        // One catalogue reply, read on the pool thread, feeds whichever branch
                        // below applies.
                        string res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigCat);

                        if (SelectedDevice.IsDemoDevice)
                        {
                            string[] cat = res.Split(',');

                            if (cat.Length != 0)
                            {
                                // The clear and each add are separate Invoke calls, each waiting
                                // for the UI thread.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Clear();
                                });

                                foreach (string val in cat)
                                {
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Add(val.Trim());
                                        });
                                    }
                                }

                                // The demo list gets the new name added by hand, on the
                                // dispatcher thread, even if the reply already listed it.
                                Application.Current.Dispatcher.Invoke(() => SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Add(SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.Trim()));

                                // Selects the first entry equal to the new name, ignoring case;
                                // the entry just added matches it.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant() == SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText.Trim().ToLowerInvariant());

                                // Emptied only after the selection, which still needs the typed
                                // name.
                                SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText = string.Empty;

                            }
                        }
                        else
                        {
                            string[] cat = res.Split(',');

                            if (cat.Length != 0)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // The flag is raised inside the same Invoke as the clear,
                                    // before the list is rebuilt.
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;

                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Clear();
                                });

                                foreach (string val in cat)
                                {
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Add(val.Trim());
                                        });
                                    }
                                }

                                // Asks the instrument which profile is now selected.
                                string res1 = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigSelect);

                                // Here the trimmed reply must equal an entry, ignoring case,
                                // unlike the substring match in ReadBatSettings.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant() == res1.ToLowerInvariant().Trim());


                                // When a selection is found, the five limits are loaded with
                                // writes suppressed; otherwise the view shows no selected profile.
                                if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name != null)
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = true;

                                    ReadBatTestConfig();
                                }
                                else
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = false;
                                }

                            }

                            // Emptied whatever the catalogue held, after the selection has been
                            // worked out.
                            SelectedDevice.Module.BatteryTestDeviceModel.NewProfileText = string.Empty;

                        }

                        // Sent from the pool thread once either branch has finished.
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });

                    });
                }
            }
            else
            {
                // Reached only for null or empty text; the count check above still runs first.
                RadWindow.Alert(new DialogParameters
                {
                    Content = $"{" Battery Profile Name cannot be empty."}",
                    Owner = Application.Current.MainWindow
                });

            }
        }
    }

}

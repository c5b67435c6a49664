/*
 * Drives one device's workspace. The view model owns the device set on SelectedDevice, builds tab
 * views for it and hands each TabItemView to the WeakReferenceMessenger, where another recipient
 * shows or removes it by DeviceNo. Setting SelectedDevice hooks the communication service, so
 * device traffic lands in the bus monitor list. A lost link resets run flags, clears tabs, reopens
 * Settings and starts a background loop that reconnects once a second. Manual connect and that
 * loop run the same sequence: Connect, read the chassis count, decode option parameters from a
 * calibration query or a fixed fallback, then derive feature flags from firmware versions, model
 * name and chassis type. The constructor needs ApplicationContext.Instance.MainViewViewModel to
 * exist, and almost every handler dereferences SelectedDevice, so it must be set before commands
 * or messages arrive.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views;
using DCRegen.Views.SubViews;
using DeviceCommunication;
using DeviceCommunication.Exceptions;
using DeviceCommunication.Logging;
using DeviceCommunication.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Message registrations and cached tab views last as long as this instance, and each instance
    /// receives every broadcast of the types it registers for, whichever device the broadcast
    /// concerns.
    /// </summary>
    public class DeviceViewViewModel : ViewModelBase
    {
        /// <summary>
        /// Set to true by the constructor and never cleared here; the property raises no change
        /// notification, so a binding sees a later change only if it reads the property again.
        /// </summary>
        bool deviceSelected;
        DeviceModel _selectedDevice;
        bool _isLoading = false;
        bool _isEloadMode;
        bool isSyncVisible;
        KeyValue selectedTheme;
        /// <summary>
        /// The tab views below are built on first request and then kept, so later requests resend
        /// the same TabItemView and a view with whatever state it holds. Each is stamped with
        /// SelectedDevice.DeviceNo when it is created.
        /// </summary>
        TabItemView TransientListView { get; set; }
        TabItemView BatTestSequencView { get; set; }
        TabItemView PONSView { get; set; }
        TabItemView RampView { get; set; }
        TabItemView CalibrationView { get; set; }
        TabItemView ProfileView { get; set; }
        TabItemView PMPPTTestView { get; set; }
        public RelayCommand CloseViewCommnand { get; set; }
        public RelayCommand ViewFirmwareVersionsCommnand { get; set; }
        public Guid DeviceID { get; set; }
        /// <summary>
        /// These configuration tab items are rebuilt when they are null and also when their Header
        /// no longer matches the value they were created with.
        /// </summary>
        TabItemView configView { get; set; }
        TabItemView protConfigView { get; set; }
        TabItemView BatSimConfigView { get; set; }
        TabItemView BatTestConfigView { get; set; }
        TabItemView PvSimConfigView { get; set; }
        TabItemView connectionSettingView { get; set; }
        TabItemView SettingView { get; set; }

        /// <summary>
        /// Result of the latest ConnectUnit call. It is replaced at the start of each attempt and
        /// marked successful only after the full option decode. It gets an error message only on
        /// DeviceModelNotSupportedException; connection and other errors leave it at its defaults.
        /// </summary>
        DeviceCommunication.Exceptions.SimpleOperationResult SimpleOperationResult { get; set; }
        public RelayCommand ShowCommandMacroCommand { get; set; }
        public RelayCommand ShowTransientListCommnand { get; set; }
        public RelayCommand ShowCalibrationViewCommand { get; set; }
        public RelayCommand ShowProfileViewCommnand { get; set; }
        public RelayCommand ShowMPPTTestViewCommnand { get; set; }

        public RelayCommand ShowPonsViewCommnand { get; set; }
        public RelayCommand ShowRampViewCommnand { get; set; }
        public RelayCommand ShowOperatingModeSelection { get; set; }
        public RelayCommand ShowProtectionConfiguration { get; set; }
        /// <summary>
        /// Takes a tab name and sends its removal tagged with this device's number.
        /// </summary>
        public RelayCommand<string> RemoveTabItemCommand { get; set; }

        /// <summary>
        /// The string argument is ignored; the tab shown depends only on the device's current
        /// operating mode.
        /// </summary>
        public RelayCommand<string> ShowConfiguration { get; set; }

        /// <summary>
        /// The string argument is dropped; the command always sends the cached Settings tab.
        /// </summary>
        public RelayCommand<string> SettingsCommand { get; set; }
        public RelayCommand<string> SyncCommnand { get; set; }
        public RelayCommand ConnectCommand { get; set; }
        public RelayCommand DisConnectCommand { get; set; }

        public bool DeviceSelected
        {
            get { return deviceSelected; }
            set { deviceSelected = value; }
        }
        /// <summary>
        /// Setting a device wires its communication events to this view model: response traffic
        /// feeds the bus monitor, and a lost link runs the disconnect-and-reconnect path.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
                if (SelectedDevice != null)
                {
                    // Handlers are removed before they are added, so setting the same device again
                    // leaves one subscription each instead of two. Only the new device's service
                    // is touched, and setting null only raises the change notification.
                    SelectedDevice.CommunicationService.OnResonseFromDevice -= OnResponseFromDeviceHandler;
                    SelectedDevice.CommunicationService.OnCommunicationLost -= OnCommunicationLostHandler;
                    SelectedDevice.CommunicationService.OnCommunicationLost += OnCommunicationLostHandler;
                    SelectedDevice.CommunicationService.OnResonseFromDevice += OnResponseFromDeviceHandler;
                }
            }
        }
        /// <summary>
        /// Updated from IsLoadingMessageItem broadcasts, which carry no device number, so every
        /// instance of this view model follows the same busy state.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public bool IsEloadMode
        {
            get => _isEloadMode;
            set
            {
                _isEloadMode = value;
                RaisePropertyChanged("IsEloadMode");
            }
        }
        public bool IsSyncVisible
        {
            get => isSyncVisible;
            set
            {
                isSyncVisible = value;
                RaisePropertyChanged("IsSyncVisible");
            }
        }

        /// <summary>
        /// Copied once from the main view model in the constructor; a later change there reaches
        /// this property only if something sets it again.
        /// </summary>
        public KeyValue SelectedTheme
        {
            get => selectedTheme;
            set
            {
                selectedTheme = value;
                RaisePropertyChanged("SelectedTheme");
            }
        }

        /// <summary>
        /// Only asks for confirmation. The removal itself happens in OnConfirmationCloseViewClosed,
        /// and only when the user picks Yes.
        /// </summary>
        private void OnCloseView()
        {

            string content = "Do you really want to remove the device?";

            DialogParameters dp = new DialogParameters();
            dp.Content = content;
            dp.OkButtonContent = "Yes";
            dp.CancelButtonContent = "No";
            // The Closed handler is attached before Confirm opens the window, so it is in place
            // when the window reports the answer.
            dp.Closed += OnConfirmationCloseViewClosed;
            dp.Owner = Application.Current.MainWindow;
            Telerik.Windows.Controls.RadWindow.Confirm(dp);

        }

        /// <summary>
        /// Holds the device info dialog while it is open. BatSimTableDataViewDialog_Closed clears
        /// it when the window closes, so each later request builds a fresh dialog bound to the
        /// current SelectedDevice.
        /// </summary>
        FirmwareVersionsDataView FirmwareVersionsDialog { get; set; }
        /// <summary>
        /// ShowDialog is modal and returns only after the window has closed, and by then the Closed
        /// handler has reset the field.
        /// </summary>
        private void OnViewFirmwareVersions()
        {
            if (FirmwareVersionsDialog == null)
            {
                FirmwareVersionsDialog = new FirmwareVersionsDataView(SelectedDevice);
                FirmwareVersionsDialog.Title = "Device Info";
                FirmwareVersionsDialog.Closed += BatSimTableDataViewDialog_Closed;
                FirmwareVersionsDialog.ResizeMode = ResizeMode.NoResize;
                FirmwareVersionsDialog.ShowDialog();
            }
            else
            {
                FirmwareVersionsDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Attached only to the device info dialog's Closed event. Dropping the reference makes the
        /// next request create a new window instead of reusing the closed one.
        /// </summary>
        private void BatSimTableDataViewDialog_Closed(object sender, EventArgs e)
        {
            FirmwareVersionsDialog = null;
        }

        /// <summary>
        /// DialogResult is a nullable bool. GetValueOrDefault turns a window dismissed without a
        /// choice (null) into false, so only an explicit Yes removes the device.
        /// </summary>
        private void OnConfirmationCloseViewClosed(object sender, global::Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            if (e.DialogResult.GetValueOrDefault())
            {
                // Marking the device closed also ends a running reconnect loop, which checks
                // DeviceClosed after each pass.
                SelectedDevice.DeviceClosed = true;
                // The close message carries both this view model's DeviceID and the device number;
                // whatever handles it does the actual removal.
                WeakReferenceMessenger.Default.Send(new CloseDispatcherMessageItem { GUID = DeviceID, DeviceNo = this.SelectedDevice.DeviceNo });
            }
        }

        /// <summary>
        /// Helper for the chassis count, chassis type and series mode reads during connect and
        /// reconnect.
        /// </summary>
        ReadValue ReadValue = new ReadValue();
        /// <summary>
        /// Runs the reconnect loop off the UI thread. It is started only from the
        /// communication-lost handler, and only when it is not already busy.
        /// </summary>
        BackgroundWorker ReconnectToDeviceWorker = new BackgroundWorker();

        public BusMonitorViewModel BusMonitorViewModel { get; set; }
        /// <summary>
        /// Wires every command to its handler, hooks the reconnect worker, takes the current theme
        /// from the main view model and registers for broadcast messages. The registrations use
        /// WeakReferenceMessenger with this instance as recipient, so they do not keep the view
        /// model alive, and every live instance receives each message.
        /// </summary>
        public DeviceViewViewModel()
        {
            CloseViewCommnand = new RelayCommand(() =>
            {
                OnCloseView();
            });

            ViewFirmwareVersionsCommnand = new RelayCommand(() =>
            {
                OnViewFirmwareVersions();
            });

            ShowCommandMacroCommand = new RelayCommand(() =>
            {
                OnShowCommandMacroCommand();
            });

            ShowOperatingModeSelection = new RelayCommand(() =>
            {
                OnShowOperatingModeSelection();
            });

            RemoveTabItemCommand = new RelayCommand<string>((string item) =>
            {
                OnSingleTabRemoved(item);
            });

            ShowConfiguration = new RelayCommand<string>((string item) =>
            {
                OnShowConfiguration();
            });

            ShowPonsViewCommnand = new RelayCommand(() =>
            {
                OnShowPonsViewCommnand();
            });

            ShowRampViewCommnand = new RelayCommand(() =>
            {
                OnShowRampViewCommnand();
            });

            ShowTransientListCommnand = new RelayCommand(() =>
            {
                OnShowTransientListCommnand();
            });

            ShowCalibrationViewCommand = new RelayCommand(() =>
            {
                OnShowCalibrationViewCommnand();
            });

            ShowProfileViewCommnand = new RelayCommand(() =>
            {
                OnShowProfileViewCommnand();
            });

            ShowMPPTTestViewCommnand = new RelayCommand(() =>
            {
                OnShowMPPTTestViewCommnand();
            });

            ShowProtectionConfiguration = new RelayCommand(() =>
            {
                OnShowProtectionConfigViewCommnand();
            });

            SettingsCommand = new RelayCommand<string>((string item) =>
            {
                OnShowSettingsCommnand();
            });

            ConnectCommand = new RelayCommand(() =>
            {
                ConnectUnit();
            });

            DisConnectCommand = new RelayCommand(() =>
            {
                DisConnectUnit();
            });
            // The worker's handlers are attached once here, so each later RunWorkerAsync reuses
            // them without adding duplicates.
            ReconnectToDeviceWorker.DoWork += ReconnectToDeviceWorker_DoWork;
            ReconnectToDeviceWorker.RunWorkerCompleted += ReconnectToDeviceWorker_RunWorkerCompleted;

            // Dereferences the main view model, so the main view model must exist before this
            // constructor runs.
            SelectedTheme = ApplicationContext.Instance.MainViewViewModel.SelectedTheme;

            DeviceSelected = true;
            // The bus monitor list filled by OnResponseFromDeviceHandler belongs to this instance,
            // so each device keeps its own traffic history.
            BusMonitorViewModel = new BusMonitorViewModel();

            WeakReferenceMessenger.Default.Register<IsLoadingMessageItem>(this, (ob, item) =>
            {
                UpdateBusyStatus(item);
            });

            // Forwarded without any device check. Each instance turns every such message into a
            // TabItemRemoveMessageItem, so with several device views open the same removal is sent
            // once per instance.
            WeakReferenceMessenger.Default.Register<MessageItemRemoveAllTabItem>(this, (ob, item) =>
            {
                OnTabRemoved(item.TabName, item.DeviceNo);
            });

            // The profile and battery test handlers compare DeviceNo themselves, so only the
            // owning view opens the tab.
            WeakReferenceMessenger.Default.Register<PVSIMProfileTabItem>(this, (ob, item) =>
            {
                onPvSimProfileAdd(item.DeviceNo);
            });

            WeakReferenceMessenger.Default.Register<BatTestSeqTabItem>(this, (ob, item) =>
            {
                onBatTestSeqAdd(item.DeviceNo);
            });

            // CreateMPPTInstance builds the MPPT measurement view for the matching device; see
            // OnResetSetDataContext.
            WeakReferenceMessenger.Default.Register<CreateMPPTInstance>(this, (ob, item) =>
            {
                OnResetSetDataContext(item);
            });
        }

        private void OnClearFault()
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ClearError,
                                                          SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
        }

        /// <summary>
        /// Opens the PV simulation profile tab only when the message names this device; if
        /// SelectedDevice is unset, the comparison throws.
        /// </summary>
        private void onPvSimProfileAdd(int item)
        {
            if (item == SelectedDevice.DeviceNo)
            {
                OnShowProfileViewCommnand();
            }
        }

        /// <summary>
        /// Goes through OnShowTransientListCommnand, so what opens depends on the operating mode.
        /// BATTEST mode gets the battery test sequence; SOURCE, ELOAD and Undefined get the
        /// transient list.
        /// </summary>
        private void onBatTestSeqAdd(int item)
        {
            if (item == SelectedDevice.DeviceNo)
            {
                OnShowTransientListCommnand();
            }
        }

        private void ReconnectToDeviceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Repeats a full connect until a pass completes without an exception, the device is
        /// closed, or CanReconnect turns false. Each pass reruns the same identification and option
        /// decode as ConnectUnit, but it connects with Module.ChassisNumber and replaces DeviceInfo
        /// with the fresh identification. It runs on a worker thread, so every SelectedDevice
        /// property set here happens off the UI thread.
        /// </summary>
        private void ReconnectToDeviceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool workFlag;
            do
            {
                // Set at the start of every pass and cleared only after the loop exits, so it
                // stays true across failed attempts and the one-second waits.
                SelectedDevice.IsReconnecting = true;
                workFlag = false;
                try
                {
                    DeviceIdentificationInfo devconInfo = SelectedDevice.CommunicationService.Connect(SelectedDevice.ConnectionParam, SelectedDevice.Module.ChassisNumber);
                    // The chassis name is copied from the old info into the new one before the new
                    // info replaces DeviceInfo, so the name survives the swap.
                    devconInfo.ChassisName = SelectedDevice.DeviceInfo.ChassisName;
                    // UpdateDevice gets the new info before DeviceInfo is reassigned; from here
                    // on, the version checks read the fresh values.
                    SelectedDevice.UpdateDevice(devconInfo);
                    SelectedDevice.DeviceInfo = devconInfo;
                    SelectedDevice.IsConnected = true;
                    SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.LIVE;
                    // The count read here gates the chassis type feature flags further down, which
                    // change only when it is above one.
                    SelectedDevice.Module.ChassisCount = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.ChassisCount, System.Threading.CancellationToken.None);

                    // Holds the option string that was applied, so the ERDA and chassis type
                    // checks below can test it; each branch of the following chain assigns it.
                    string MiBEAMOption = "";
                    /////MiBEAMOptions Parameter
                    if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.072 &&
                        Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.103)
                    {
                        // Reached when CommunicationController is at least 5.072 and
                        // FirmWareRevision at least 4.103, both parsed as doubles with the current
                        // culture's number format. For example, 5.08 with 4.11 qualifies, while
                        // 5.07 with 4.20 falls through to the firmware 9.0 test and then the
                        // fallback. Up to three tries of the calibration query follow.
                        for (int i = 1; i <= 3; i++)
                        {
                            try
                            {
                                // A failed read and an empty value both throw into the catch
                                // below, so each counts as a failed try in the same way.
                                var CalibData = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:SYST:CONFIG?");
                                if (CalibData.IsOperationSuccessful)
                                {
                                    if (!string.IsNullOrEmpty(CalibData.DeviceValue))
                                    {
                                        // On the first non-empty answer, the device's own option
                                        // string is decoded into MiBEAMOptionParams and the loop
                                        // stops.
                                        ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions(CalibData.DeviceValue, SelectedDevice.Module.MiBEAMOptionParams);
                                        MiBEAMOption = CalibData.DeviceValue;
                                        break;
                                    }
                                    else
                                    {
                                        throw new Exception("Data is empty");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Read failed");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(Logger.LogSeverity.Debug, ex.Message);
                                // After the third failed try, the fixed fallback string is decoded
                                // instead, so the parameters are filled even when the query never
                                // succeeds. Earlier failures are only logged at Debug before the
                                // next try.
                                if (i == 3)
                                {
                                    ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HFC7FFF3F", SelectedDevice.Module.MiBEAMOptionParams);
                                    MiBEAMOption = "#HFC7FFF3F";
                                    break;
                                }
                            }
                        }

                    }
                    else if (Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 9.0)
                    {
                        // Firmware 9.0 or newer takes this fixed option string when the first test
                        // fails. The first test is checked first, so a 9.x firmware with a
                        // controller at 5.072 or above still queries the device.
                        ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HA47FCF21", SelectedDevice.Module.MiBEAMOptionParams);
                        MiBEAMOption = "#HA47FCF21";
                    }
                    else
                    {
                        // Every other device uses the same fallback string as a failed query.
                        ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HFC7FFF3F", SelectedDevice.Module.MiBEAMOptionParams);
                        MiBEAMOption = "#HFC7FFF3F";
                    }

                    // At this point devconInfo and DeviceInfo are the same object, so slew mode
                    // follows the same thresholds as the option query: 5.072 with 4.103 enables
                    // it, 5.071 disables it.
                    if (Convert.ToDouble(devconInfo.CommunicationController) >= 5.072 &&
                           Convert.ToDouble(devconInfo.FirmWareRevision) >= 4.103)
                    {
                        SelectedDevice.Module.MiBEAMOptionParams.SlewMode_Applicable = true;
                    }
                    else
                    {
                        SelectedDevice.Module.MiBEAMOptionParams.SlewMode_Applicable = false;
                    }

                    // The model name is split on dashes, so "MIB-1500-X" gives ["MIB", "1500",
                    // "X"]. A MIB model with no second part, or with a second part that is not an
                    // integer, throws here, which fails the pass and triggers another try.
                    var SystemModel = SelectedDevice.DeviceInfo.Model.Split(new string[] { "-" }, StringSplitOptions.None);
                    // The ERDA flag is set when the applied option string contains this text,
                    // compared without regard to case; the same test later turns chassis type
                    // support off.
                    if (MiBEAMOption.ToLowerInvariant().Contains("A47FCF21".ToLowerInvariant()))
                    {
                        SelectedDevice.IsERDADevice = true;
                    }
                    else
                    {
                        SelectedDevice.IsERDADevice = false;
                    }
                    // Parallel mode applies only to MIB models, in any letter case, whose second
                    // part is 1500 or 2000. "mib-2000" enables it; "MIB-1000" or any other prefix
                    // disables it.
                    if (SystemModel[0].ToLower() == "MIB".ToLower())
                    {
                        if ((int.Parse(SystemModel[1]) == 1500) || (int.Parse(SystemModel[1]) == 2000))
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable = true;
                        }
                        else
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable = false;
                        }
                    }
                    else
                    {
                        SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable = false;
                    }
                    // Chassis type support needs the higher thresholds of controller 5.078 and
                    // firmware 4.112; a device below them has it turned off and no chassis type is
                    // read.
                    if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.078 &&
                        Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.112)
                    {
                        // With the ERDA option string applied, chassis type support is off and
                        // nothing further is read.
                        if (MiBEAMOption.ToLowerInvariant().Contains("A47FCF21".ToLowerInvariant()))
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                        }
                        else
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable = true;
                            // The default of a string is null, so a missing answer skips all
                            // chassis type handling and leaves the status fields as they were.
                            var ChassisType = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.SystChassisType, System.Threading.CancellationToken.None);
                            if (ChassisType != default)
                            {
                                // There are three outcomes: "parallel" enables four feature flags,
                                // "series" disables them, and any other text, including "series
                                // split phase", takes the split phase branch, which also disables
                                // them. The flags change only when more than one chassis is
                                // present; with a single chassis they keep their current values,
                                // but the status text is still set.
                                if (ChassisType.ToLowerInvariant() == "parallel")
                                {
                                    if (SelectedDevice.Module.ChassisCount > 1)
                                    {
                                        SelectedDevice.Module.MiBEAMOptionParams.List_Ramp_Applicable = true;
                                        SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable = true;
                                        SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable = true;
                                        SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable = true;
                                    }
                                    SelectedDevice.Module.ChassisTypeStatus = "Parallel";
                                }
                                else if (ChassisType.ToLowerInvariant() == "series")
                                {
                                    if (SelectedDevice.Module.ChassisCount > 1)
                                    {
                                        SelectedDevice.Module.MiBEAMOptionParams.List_Ramp_Applicable = false;
                                        SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable = false;
                                        SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable = false;
                                        SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable = false;
                                    }
                                    SelectedDevice.Module.ChassisTypeStatus = "Series";
                                    // Series chassis also read the series mode. Any answer other
                                    // than "grounded", in any letter case, is shown as Non Gnd,
                                    // and a null answer throws and fails the pass.
                                    var seriesMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.PONSSeriesMode, System.Threading.CancellationToken.None);

                                    if (seriesMode.ToLowerInvariant() == "grounded")
                                    {
                                        SelectedDevice.Module.SeriesModeStatus = "Grounded";
                                    }
                                    else
                                    {
                                        SelectedDevice.Module.SeriesModeStatus = "Non Gnd";
                                    }
                                }
                                else
                                {

                                    // Handled like series, but with the split phase label.
                                    if (SelectedDevice.Module.ChassisCount > 1)
                                    {
                                        SelectedDevice.Module.MiBEAMOptionParams.List_Ramp_Applicable = false;
                                        SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable = false;
                                        SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable = false;
                                        SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable = false;
                                    }
                                    SelectedDevice.Module.ChassisTypeStatus = "Series Split Ph";
                                    var seriesMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.PONSSeriesMode, System.Threading.CancellationToken.None);

                                    if (seriesMode.ToLowerInvariant() == "grounded")
                                    {
                                        SelectedDevice.Module.SeriesModeStatus = "Grounded";
                                    }
                                    else
                                    {
                                        SelectedDevice.Module.SeriesModeStatus = "Non Gnd";
                                    }
                                }
                                // The split phase flag needs the exact text "series split phase"
                                // and more than one chassis. With ChassisCount 1 it stays false
                                // even though the status shows Series Split Ph; an unrecognised
                                // chassis type also shows that label, with the flag false.
                                if ((ChassisType.ToLowerInvariant() == "series split phase") && (SelectedDevice.Module.ChassisCount > 1))
                                {
                                    SelectedDevice.Module.IsSeriesSplitPhaseMode = true;
                                }
                                else
                                {
                                    SelectedDevice.Module.IsSeriesSplitPhaseMode = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                    }
                    workFlag = false;
                }
                catch (Exception)
                {
                    workFlag = true;
                }
                // The one-second pause follows every pass, successful ones included, so
                // IsReconnecting clears about a second after the link is back.
                Thread.Sleep(1000);
                // Checked after the pause, so a close request or a CanReconnect of false stops the
                // retries even while connects keep failing.
                if (SelectedDevice.DeviceClosed || !SelectedDevice.CanReconnect)
                {
                    workFlag = false;
                }
            } while (workFlag);
            SelectedDevice.IsReconnecting = false;
        }

        void UpdateBusyStatus(IsLoadingMessageItem item)
        {
            IsLoading = item.IsLoading;
        }
        /// <summary>
        /// Called by the communication service for each exchange, possibly off the UI thread, so
        /// the bus monitor update is queued on the dispatcher. Reads add a request entry and a
        /// response entry, writes add only a request, and other command types add nothing.
        /// </summary>
        private void OnResponseFromDeviceHandler(CommandType type, string command, string response)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (type == CommandType.Read)
                {
                    // A read adds two entries, so two are dropped from the front once the list
                    // holds 1500 or more. The list can reach 1501: at 1499 a read adds two with no
                    // removal, and from then on each read removes two and adds two.
                    if (BusMonitorViewModel.BusMonitorItems.Count >= 1500)
                    {
                        BusMonitorViewModel.BusMonitorItems.Remove(BusMonitorViewModel.BusMonitorItems[0]);
                        BusMonitorViewModel.BusMonitorItems.Remove(BusMonitorViewModel.BusMonitorItems[0]);
                    }

                    BusMonitorItem item = new BusMonitorItem
                    {
                        BusMonitorItemData = command,
                        BusMonitorItemData_Display = command,
                        ItemType = BusMonitorItemType.Request
                    };
                    BusMonitorViewModel.BusMonitorItems.Add(item);

                    string result = response;
                    // A response longer than 50 characters shows only its first 20 plus an
                    // ellipsis, 23 characters in all, while BusMonitorItemData keeps the full
                    // text. A 50-character response is shown whole.
                    if (response.Length > 50)
                    {
                        result = response.Substring(0, 20) + "...";
                    }

                    item = new BusMonitorItem
                    {
                        BusMonitorItemData = response,
                        BusMonitorItemData_Display = result,
                        ItemType = BusMonitorItemType.Response
                    };
                    // A response that contains the text ErrorMessage anywhere is flagged as an
                    // error entry.
                    if (response.Contains("ErrorMessage"))
                    {
                        item.HasError = true;
                    }
                    BusMonitorViewModel.BusMonitorItems.Add(item);
                }
                else if (type == CommandType.Write)
                {
                    // A write adds a single entry, so one is dropped to keep the list from
                    // growing.
                    if (BusMonitorViewModel.BusMonitorItems.Count >= 1500)
                    {
                        BusMonitorViewModel.BusMonitorItems.Remove(BusMonitorViewModel.BusMonitorItems[0]);
                    }

                    BusMonitorItem item = new BusMonitorItem
                    {
                        BusMonitorItemData = command,
                        BusMonitorItemData_Display = command,
                        ItemType = BusMonitorItemType.Request
                    };
                    BusMonitorViewModel.BusMonitorItems.Add(item);
                }

            }), null);
        }

        /// <summary>
        /// Runs the loss steps directly on the UI thread, or queues the same steps onto it from any
        /// other thread. The steps mark the device disconnected and reconnectable, announce the
        /// loss and ask for all of this device's tabs to be removed. They also reopen Settings and
        /// clear data logging and every running test or profile flag.
        /// </summary>
        private void OnCommunicationLostHandler(string errorMessage)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.DISCONNECTED;
                SelectedDevice.IsConnected = false;
                // CanReconnect must stay true for the reconnect loop to keep trying after a failed
                // pass.
                SelectedDevice.CanReconnect = true;
                WeakReferenceMessenger.Default.Send(new MessageItem { MessageType = MessageType.Information, Data = string.Format("Communication Lost.") });
                // The removal request goes out before Settings is sent again. Messenger sends are
                // synchronous, so the Settings tab reaches its recipient after the clear request
                // has been handled.
                WeakReferenceMessenger.Default.Send(new RemoveAllTabItemMessageItem { DeviceNo = SelectedDevice.DeviceNo });
                OnShowSettingsCommnand();
                SelectedDevice.IsDataLogging = false;
                SelectedDevice.CanDataLog = true;
                SelectedDevice.Module.TransientModel.IsTransientRunning = false;
                SelectedDevice.Module.IsRampRunning = false;
                SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning = false;
                SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = false;
                SelectedDevice.Module.PVSIMDeviceModel.ProfileViewLoaded = false;
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = false;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                  {
                      SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.DISCONNECTED;
                      SelectedDevice.IsConnected = false;
                      SelectedDevice.CanReconnect = true;
                      WeakReferenceMessenger.Default.Send(new MessageItem { MessageType = MessageType.Information, Data = string.Format("Communication Lost.") });
                      WeakReferenceMessenger.Default.Send(new RemoveAllTabItemMessageItem { DeviceNo = SelectedDevice.DeviceNo });
                      OnShowSettingsCommnand();
                      SelectedDevice.IsDataLogging = false;
                      SelectedDevice.CanDataLog = true;
                      SelectedDevice.Module.TransientModel.IsTransientRunning = false;
                      SelectedDevice.Module.IsRampRunning = false;
                      SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning = false;
                      SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = false;
                      SelectedDevice.Module.PVSIMDeviceModel.ProfileViewLoaded = false;
                      SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = false;

                  }), null);
            }
            // BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is
            // still busy, so a loss reported while the reconnect loop runs is left to that loop.
            // When called from another thread, the worker starts before the queued state reset has
            // necessarily run.
            if (!ReconnectToDeviceWorker.IsBusy)
            {
                ReconnectToDeviceWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Repeats the incoming removal with its tab name and device number unchanged. There is no
        /// device check, so this instance also forwards removals meant for other devices.
        /// </summary>
        private void OnTabRemoved(string item, int deviceno)
        {
            WeakReferenceMessenger.Default.Send(new TabItemRemoveMessageItem { TabName = item, DeviceNo = deviceno });
        }

        /// <summary>
        /// Tags the removal with this view's device, so only that device's tab with this name is
        /// meant.
        /// </summary>
        private void OnSingleTabRemoved(string item)
        {
            WeakReferenceMessenger.Default.Send(new TabItemRemoveMessageItem { TabName = item, DeviceNo = this.SelectedDevice.DeviceNo });
        }

        /// <summary>
        /// Unlike the cached tabs, a new CommandMacros view and tab item are built on every call,
        /// so each request sends a fresh view with new state.
        /// </summary>
        public void OnShowCommandMacroCommand()
        {
            var obj = new CommandMacros();
            obj.SetDataContext(this.SelectedDevice);
            var tabItem = new TabItemView { Name = string.Format("CommandMacro"), Header = string.Format("Command Macro"), View = obj, DeviceNo = SelectedDevice.DeviceNo };
            WeakReferenceMessenger.Default.Send(tabItem);
        }

        /// <summary>
        /// Also built fresh on every call.
        /// </summary>
        void OnShowOperatingModeSelection()
        {
            var obj = new OperatingModeSelection();
            obj.SetDataContext(this.SelectedDevice);
            var tabItem = new TabItemView { Name = string.Format("SystemModeSelection"), Header = string.Format("Operating Mode Selection"), View = obj, DeviceNo = SelectedDevice.DeviceNo };
            WeakReferenceMessenger.Default.Send(tabItem);
        }

        /// <summary>
        /// Picks the tab from the current operating mode: SOURCE, ELOAD and Undefined get the
        /// transient list, BATTEST gets the battery test sequence, and any other mode does nothing.
        /// </summary>
        public void OnShowTransientListCommnand()
        {
            var opMode = this.SelectedDevice.Module.OperatingMode;
            if (opMode.ModeEnum == OperatingModeEnum.SOURCE || opMode.ModeEnum == OperatingModeEnum.ELOAD || opMode.ModeEnum == OperatingModeEnum.Undefined)
            {
                if (TransientListView == null)
                {
                    var obj1 = new TransientListEditor();
                    obj1.SetDataContext(SelectedDevice);
                    TransientListView = new TabItemView { Name = string.Format("TransientListEditor"), Header = string.Format("TransientListEditor"), View = obj1, DeviceNo = SelectedDevice.DeviceNo };
                }
                WeakReferenceMessenger.Default.Send(TransientListView);
            }
            else if (opMode.ModeEnum == OperatingModeEnum.BATTEST)
            {
                // The sequence needs controller 5.073 and firmware 4.104 or newer, or a demo
                // device: 5.073 with 4.104 passes, while 5.073 with 4.103 shows the alert. The
                // version strings are parsed before the demo flag is looked at.
                if ((Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 &&
                            Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104) ||
                            SelectedDevice.IsDemoDevice)
                {
                    if (BatTestSequencView == null)
                    {
                        var obj1 = new BatTestSequenceView();
                        obj1.SetDataContext(SelectedDevice);
                        BatTestSequencView = new TabItemView { Name = string.Format("BatteryTestSequence"), Header = string.Format("Battery Test Sequence"), View = obj1, DeviceNo = SelectedDevice.DeviceNo };
                    }
                    WeakReferenceMessenger.Default.Send(BatTestSequencView);
                }
                else
                {
                    // Dispatcher.Invoke runs the alert on the UI thread even when this method is
                    // reached from a message handler on another thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var dia = new DialogParameters();
                        dia.Content = "Battery test sequence is supported from firmware versions" + Environment.NewLine +
                                        "Communication Controller - - 5.073 and above" + Environment.NewLine +
                                        "System Interface - 4.104 and above";
                        dia.Owner = Application.Current.MainWindow;
                        RadWindow.Alert(dia);
                    });
                }
            }
        }

        /// <summary>
        /// One ConfigurationView instance is shared by the Configuration tab and the
        /// GeneralConfiguration tab; whichever is requested first creates it.
        /// </summary>
        public ConfigurationView ConfigurationView { get; set; }
        /// <summary>
        /// Chooses the configuration tab by operating mode. SOURCE, ELOAD and Undefined show the
        /// shared ConfigurationView; BATTEST, BATSIM and PVSIM each get their own view; any other
        /// mode sends nothing. All four tab items share the Name "Configuration" and differ only in
        /// Header.
        /// </summary>
        void OnShowConfiguration()
        {
            var opMode = this.SelectedDevice.Module.OperatingMode;
            if (opMode.ModeEnum == OperatingModeEnum.SOURCE || opMode.ModeEnum == OperatingModeEnum.ELOAD || opMode.ModeEnum == OperatingModeEnum.Undefined)
            {
                if (ConfigurationView == null)
                {
                    ConfigurationView = new ConfigurationView();
                    ConfigurationView.SetDataContext(SelectedDevice);
                }
                // The cached item is rebuilt when it is missing or its Header no longer reads
                // "Configuration"; a rebuilt item still wraps the same ConfigurationView.
                if (configView == null || configView.Header != "Configuration")
                {
                    configView = new TabItemView { Name = string.Format("Configuration"), Header = string.Format("Configuration"), View = this.ConfigurationView, DeviceNo = SelectedDevice.DeviceNo };
                }
                WeakReferenceMessenger.Default.Send(configView);
            }
            else if (this.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
            {
                if (BatTestConfigView == null || BatTestConfigView.Header != "BatTestConfiguration")
                {
                    var obj1 = new BatTestConfigView();
                    obj1.SetDataContext(SelectedDevice);
                    BatTestConfigView = new TabItemView { Name = string.Format("Configuration"), Header = string.Format("BatTestConfiguration"), View = obj1, DeviceNo = SelectedDevice.DeviceNo };
                }
                WeakReferenceMessenger.Default.Send(BatTestConfigView);
            }
            else if (this.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM)
            {
                if (BatSimConfigView == null || BatSimConfigView.Header != "BatSimConfiguration")
                {
                    var obj1 = new BatSimConfigView();
                    obj1.SetDataContext(SelectedDevice);
                    BatSimConfigView = new TabItemView { Name = string.Format("Configuration"), Header = string.Format("BatSimConfiguration"), View = obj1, DeviceNo = SelectedDevice.DeviceNo };
                }
                WeakReferenceMessenger.Default.Send(BatSimConfigView);
            }
            else if (this.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
            {
                if (PvSimConfigView == null || PvSimConfigView.Header != "PvSimConfiguration")
                {
                    var obj1 = new PVSIMConfigView();
                    obj1.SetDataContext(SelectedDevice);
                    PvSimConfigView = new TabItemView { Name = string.Format("Configuration"), Header = string.Format("PvSimConfiguration"), View = obj1, DeviceNo = SelectedDevice.DeviceNo };
                }
                WeakReferenceMessenger.Default.Send(PvSimConfigView);
            }

        }

        ProtectionConfigView ProtectionConfigDialog { get; set; }
        /// <summary>
        /// Sends the shared ConfigurationView under the Name GeneralConfiguration, so the same view
        /// can be requested under two different tab names.
        /// </summary>
        void OnShowProtectionConfigViewCommnand()
        {
            if (ConfigurationView == null)
            {
                ConfigurationView = new ConfigurationView();
                ConfigurationView.SetDataContext(SelectedDevice);
            }
            if (protConfigView == null || protConfigView.Header != "GeneralConfiguration")
            {
                protConfigView = new TabItemView { Name = string.Format("GeneralConfiguration"), Header = string.Format("GeneralConfiguration"), View = this.ConfigurationView, DeviceNo = SelectedDevice.DeviceNo };
            }
            WeakReferenceMessenger.Default.Send(protConfigView);
        }

        void ProtectionConfigDialog_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The PONS, RAMP, Settings, Calibration and Profile tabs are each created once with
        /// SelectedDevice as data context and then resent unchanged; a later change of
        /// SelectedDevice does not rebind them.
        /// </summary>
        public void OnShowPonsViewCommnand()
        {
            if (PONSView == null)
            {
                var obj2 = new PonsConfigurationView();
                obj2.SetDataContext(SelectedDevice);
                PONSView = new TabItemView { Name = string.Format("PonsConfiguration"), Header = string.Format("PONS"), View = obj2, DeviceNo = SelectedDevice.DeviceNo };

            }
            WeakReferenceMessenger.Default.Send(PONSView);
        }

        public void OnShowRampViewCommnand()
        {
            if (RampView == null)
            {
                var obj2 = new RampView();
                obj2.SetDataContext(SelectedDevice);
                RampView = new TabItemView { Name = string.Format("Ramp"), Header = string.Format("RAMP"), View = obj2, DeviceNo = SelectedDevice.DeviceNo };
            }
            WeakReferenceMessenger.Default.Send(RampView);
        }

        /// <summary>
        /// Also used by the disconnect and communication-lost paths to put Settings back after the
        /// tabs are cleared. ConnectUnit reaches into this cached view to update the connection
        /// details.
        /// </summary>
        void OnShowSettingsCommnand()
        {
            if (SettingView == null)
            {
                var obj2 = new SettingView();
                obj2.SetDataContext(SelectedDevice);
                SettingView = new TabItemView { Name = string.Format("Settings"), Header = string.Format("Settings"), View = obj2, DeviceNo = SelectedDevice.DeviceNo };
            }
            WeakReferenceMessenger.Default.Send(SettingView);
        }


        public void OnShowCalibrationViewCommnand()
        {
            if (CalibrationView == null)
            {
                var obj2 = new CalibrationView();
                obj2.SetDataContext(SelectedDevice);
                CalibrationView = new TabItemView { Name = string.Format("Calibration"), Header = string.Format("CALIBRATION"), View = obj2, DeviceNo = SelectedDevice.DeviceNo };
            }
            WeakReferenceMessenger.Default.Send(CalibrationView);
        }

        public void OnShowProfileViewCommnand()
        {
            if (ProfileView == null)
            {
                var obj2 = new PVSIMProfileView();
                obj2.SetDataContext(SelectedDevice);
                ProfileView = new TabItemView { Name = string.Format("Profile"), Header = string.Format("PROFILE"), View = obj2, DeviceNo = SelectedDevice.DeviceNo };
            }
            WeakReferenceMessenger.Default.Send(ProfileView);
        }

        /// <summary>
        /// Null until a CreateMPPTInstance message for this device arrives; the EN50530 tab wraps
        /// whatever it holds when the tab is first built.
        /// </summary>
        public MPPTMeasurementView MPPTMeasurementView { get; set; }
        /// <summary>
        /// The EN50530 MPPT Test button is offered once the PV read has built the MPPT view.
        /// </summary>
        public bool IsMPPTTestViewAvailable => MPPTMeasurementView != null;
        /// <summary>
        /// Builds the measurement view only for a message naming this device, and only while the
        /// MPPT tab has not been created. Once the tab exists, later messages never replace the
        /// view it shows.
        /// </summary>
        public void OnResetSetDataContext(CreateMPPTInstance Device)
        {
            if (SelectedDevice.DeviceNo == Device.Device.DeviceNo && PMPPTTestView == null)
            {
                // Invoke creates the view on the UI thread, whatever thread sent the message, and
                // returns once the view is built.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MPPTMeasurementView = new MPPTMeasurementView();
                    MPPTMeasurementView.SetDataContext(Device.Device);
                    // IsMPPTTestViewAvailable is computed, so its change must be raised by hand
                    // after the view is assigned.
                    RaisePropertyChanged("IsMPPTTestViewAvailable");
                });
            }
        }

        /// <summary>
        /// The tab takes whatever MPPTMeasurementView holds when first built. The button is
        /// offered only once a CreateMPPTInstance message for this device has built that view.
        /// </summary>
        public void OnShowMPPTTestViewCommnand()
        {
            if (PMPPTTestView == null)
            {
                PMPPTTestView = new TabItemView { Name = string.Format("EN50530MPPTTest"), Header = string.Format("EN50530 MPPT Test"), View = MPPTMeasurementView, DeviceNo = SelectedDevice.DeviceNo };

            }
            WeakReferenceMessenger.Default.Send(PMPPTTestView);
            // Marks the MPPT tab as loaded on the device model each time the tab is sent, not only
            // on the first send.
            SelectedDevice.Module.PVSIMDeviceModel.IsMPPTTestViewLoaded = true;
        }

        /// <summary>
        /// Disconnects at the user's request. It closes the link and stores the simulation
        /// parameters the communication object reports as the new DeviceParam. It then clears
        /// connection and logging state and the MPPT, profile and sequence flags, removes this
        /// device's tabs and reopens Settings. Unlike the communication-lost path, it leaves
        /// CanReconnect and the transient and ramp flags as they are and starts no reconnect.
        /// </summary>
        void DisConnectUnit()
        {
            SelectedDevice.CommunicationService.Disconnect();
            // Read after Disconnect, so DeviceParam holds what the communication object reports
            // once the link is closed.
            SelectedDevice.DeviceParam = SelectedDevice.CommunicationService.communication.GetSimParameters();
            SelectedDevice.IsConnected = false;
            SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.DISCONNECTED;
            SelectedDevice.IsDataLogging = false;
            SelectedDevice.CanDataLog = true;
            SelectedDevice.Module.MPPTTestDeviceModel.TestRunning = false;
            SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning = false;
            SelectedDevice.Module.PVSIMDeviceModel.ProfileViewLoaded = false;
            SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = false;
            WeakReferenceMessenger.Default.Send(new RemoveAllTabItemMessageItem { DeviceNo = SelectedDevice.DeviceNo });
            OnShowSettingsCommnand();
        }

        /// <summary>
        /// Toggles the link: a connected device is disconnected; otherwise it connects through
        /// ConnectionParam and runs the same option and chassis decode as the reconnect loop.
        /// Failures are sorted by type: an unsupported model is stored and shown, a connection
        /// error shows a retry message, and anything else is only logged.
        /// </summary>
        void ConnectUnit()
        {
            // A new result object is made for each attempt, so values from an earlier attempt do
            // not carry over.
            SimpleOperationResult = new DeviceCommunication.Exceptions.SimpleOperationResult();
            try
            {
                if (!SelectedDevice.IsConnected)
                {
                    // A null ConnectionParam takes the demo path at the end. Otherwise, if the
                    // Settings tab has been built, its connection view model is told to update the
                    // connection details before Connect uses them; with no Settings tab, that step
                    // is skipped.
                    if (SelectedDevice.ConnectionParam != null)
                    {
                        (SettingView?.View as SettingView)?.viewmodel.ConnectionSettingViewModel.UpdateConnectionDetails();
                        // Here the chassis argument is DeviceInfo.ChassisAddress, and DeviceInfo
                        // is not replaced by the result. The version tests below read
                        // SelectedDevice.DeviceInfo, except the slew mode test, which reads
                        // devconInfo.
                        DeviceIdentificationInfo devconInfo = SelectedDevice.CommunicationService.Connect(SelectedDevice.ConnectionParam, SelectedDevice.DeviceInfo.ChassisAddress);
                        SelectedDevice.UpdateDevice(devconInfo);
                        SelectedDevice.Module.ChassisCount = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.ChassisCount, System.Threading.CancellationToken.None);
                        // With no ConnectionParam nothing is connected or decoded, and the demo
                        // device is only marked connected again.
                        string MiBEAMOption = "";
                        /////MiBEAMOptions Parameter
                        if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.072 &&
                            Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.103)
                        {
                            // Same three-try calibration query as in the reconnect loop; after the
                            // third failure, the fallback string is decoded.
                            for (int i = 1; i <= 3; i++)
                            {
                                try
                                {
                                    var CalibData = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:SYST:CONFIG?");
                                    if (CalibData.IsOperationSuccessful)
                                    {
                                        if (!string.IsNullOrEmpty(CalibData.DeviceValue))
                                        {
                                            ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions(CalibData.DeviceValue, SelectedDevice.Module.MiBEAMOptionParams);
                                            MiBEAMOption = CalibData.DeviceValue;
                                            break;
                                        }
                                        else
                                        {
                                            throw new Exception("Data is empty");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Read failed");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(Logger.LogSeverity.Debug, ex.Message);
                                    if (i == 3)
                                    {
                                        ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HFC7FFF3F", SelectedDevice.Module.MiBEAMOptionParams);
                                        MiBEAMOption = "#HFC7FFF3F";
                                        break;
                                    }
                                }
                            }

                        }
                        else if (Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 9.0)
                        {
                            ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HA47FCF21", SelectedDevice.Module.MiBEAMOptionParams);
                            MiBEAMOption = "#HA47FCF21";
                        }
                        else
                        {
                            ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HFC7FFF3F", SelectedDevice.Module.MiBEAMOptionParams);
                            MiBEAMOption = "#HFC7FFF3F";
                        }

                        if (Convert.ToDouble(devconInfo.CommunicationController) >= 5.072 &&
                            Convert.ToDouble(devconInfo.FirmWareRevision) >= 4.103)
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.SlewMode_Applicable = true;
                        }
                        else
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.SlewMode_Applicable = false;
                        }

                        // Same model parsing as in the reconnect loop. Here a malformed MIB model
                        // ends in the general catch and is only logged, and IsConnected is not set
                        // by this call.
                        var SystemModel = SelectedDevice.DeviceInfo.Model.Split(new string[] { "-" }, StringSplitOptions.None);
                        if (MiBEAMOption.ToLowerInvariant().Contains("A47FCF21".ToLowerInvariant()))
                        {
                            SelectedDevice.IsERDADevice = true;
                        }
                        else
                        {
                            SelectedDevice.IsERDADevice = false;
                        }
                        if (SystemModel[0].ToLower() == "MIB".ToLower())
                        {
                            if ((int.Parse(SystemModel[1]) == 1500) || (int.Parse(SystemModel[1]) == 2000))
                            {
                                SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable = true;
                            }
                            else
                            {
                                SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable = false;
                            }
                        }
                        else
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.ParallelMode_Applicable = false;
                        }
                        if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.078 &&
                            Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.112)
                        {
                            if (MiBEAMOption.ToLowerInvariant().Contains("A47FCF21".ToLowerInvariant()))
                            {
                                SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                            }
                            else
                            {
                                SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable = true;
                                // As in the reconnect loop, the chassis type is read only for
                                // non-ERDA devices at the higher firmware thresholds.
                                var ChassisType = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.SystChassisType, System.Threading.CancellationToken.None);
                                if (ChassisType != default)
                                {
                                    if (ChassisType.ToLowerInvariant() == "parallel")
                                    {
                                        if (SelectedDevice.Module.ChassisCount > 1)
                                        {
                                            SelectedDevice.Module.MiBEAMOptionParams.List_Ramp_Applicable = true;
                                            SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable = true;
                                            SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable = true;
                                            SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable = true;
                                        }
                                        SelectedDevice.Module.ChassisTypeStatus = "Parallel";
                                    }
                                    else if (ChassisType.ToLowerInvariant() == "series")
                                    {
                                        if (SelectedDevice.Module.ChassisCount > 1)
                                        {
                                            SelectedDevice.Module.MiBEAMOptionParams.List_Ramp_Applicable = false;
                                            SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable = false;
                                            SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable = false;
                                            SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable = false;
                                        }
                                        SelectedDevice.Module.ChassisTypeStatus = "Series";
                                        // Series mode text is mapped as in the reconnect loop:
                                        // only "grounded", in any letter case, reads as Grounded.
                                        var seriesMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.PONSSeriesMode, System.Threading.CancellationToken.None);

                                        if (seriesMode.ToLowerInvariant() == "grounded")
                                        {
                                            SelectedDevice.Module.SeriesModeStatus = "Grounded";
                                        }
                                        else
                                        {
                                            SelectedDevice.Module.SeriesModeStatus = "Non Gnd";
                                        }
                                    }
                                    else
                                    {
                                        if (SelectedDevice.Module.ChassisCount > 1)
                                        {
                                            SelectedDevice.Module.MiBEAMOptionParams.List_Ramp_Applicable = false;
                                            SelectedDevice.Module.MiBEAMOptionParams.AnalogProg_Applicable = false;
                                            SelectedDevice.Module.MiBEAMOptionParams.IsolationRelay_Applicable = false;
                                            SelectedDevice.Module.MiBEAMOptionParams.OutputSense_Applicable = false;
                                        }
                                        SelectedDevice.Module.ChassisTypeStatus = "Series Split Ph";
                                        var seriesMode = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.PONSSeriesMode, System.Threading.CancellationToken.None);

                                        if (seriesMode.ToLowerInvariant() == "grounded")
                                        {
                                            SelectedDevice.Module.SeriesModeStatus = "Grounded";
                                        }
                                        else
                                        {
                                            SelectedDevice.Module.SeriesModeStatus = "Non Gnd";
                                        }
                                    }
                                    if ((ChassisType.ToLowerInvariant() == "series split phase") && (SelectedDevice.Module.ChassisCount > 1))
                                    {
                                        SelectedDevice.Module.IsSeriesSplitPhaseMode = true;
                                    }
                                    else
                                    {
                                        SelectedDevice.Module.IsSeriesSplitPhaseMode = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            SelectedDevice.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                        }
                    }
                    else
                    {
                        // A device without connection parameters is the demo device, and it
                        // comes back as one.
                        SelectedDevice.IsConnected = true;
                        SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.DEMODEVICE;
                        return;
                    }

                    // Reached only when every step above has completed; only then is the device
                    // marked live, the demo flag cleared and a settings read requested for this
                    // device number.
                    SelectedDevice.IsConnected = true;
                    SimpleOperationResult.IsOperationSuccessful = true;
                    SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.LIVE;
                    SelectedDevice.IsDemoDevice = false;
                    WeakReferenceMessenger.Default.Send(new ReadSettingsMessegeItem { deviceNo = SelectedDevice.DeviceNo });
                }
                else
                {
                    DisConnectUnit();
                }
            }
            catch (DeviceModelNotSupportedException ex)
            {
                // Only this failure type records an error message in SimpleOperationResult.
                SimpleOperationResult.IsOperationSuccessful = false;
                SimpleOperationResult.ErrorMessage = ex.Message;
                WeakReferenceMessenger.Default.Send(new MessageItem { MessageType = MessageType.Information, Data = ex.Message });
            }
            catch (DeviceConnectionException)
            {
                // A connection failure shows a generic retry message; the exception's own text is
                // neither shown nor logged.
                WeakReferenceMessenger.Default.Send(new MessageItem { MessageType = MessageType.Information, Data = string.Format("Connection Lost. Try Again..") });
                Logger.Log(Logger.LogSeverity.Debug, "Cannot connect to device");
            }
            catch (Exception ex)
            {
                // Any other failure, including a version or model parse error, is logged and
                // nothing is shown to the user.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        void OnSyncConnect(string commandArgument)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new SyncNotificationItem());
            }
            catch (Exception ex)
            {
                Logger.Log(ex, ex.Message);
            }
        }
    }
}

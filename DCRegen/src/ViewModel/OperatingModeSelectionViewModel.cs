using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// View model for the operating mode selection of one device. The unit's system mode is read
    /// on a background worker, and the mode is changed only after the user confirms. Only the
    /// modes that the application type and the licence flags make applicable are offered.
    /// </summary>
    public class OperatingModeSelectionViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        private ObservableCollection<OperatingModeData> _operatingModes;
        public ObservableCollection<OperatingModeData> OperatingModes
        {
            get { return _operatingModes; }
            set
            {
                _operatingModes = value;
                RaisePropertyChanged("OperatingModes");
            }
        }

        private OperatingModeData _selectedOperatingMode;
        public OperatingModeData SelectedOperatingMode
        {
            get { return _selectedOperatingMode; }
            set
            {
                _selectedOperatingMode = value;
                RaisePropertyChanged("SelectedOperatingMode");
            }
        }

        public BackgroundWorker GetSystemModeSettings { get; set; }
        public RelayCommand ChangeOperatingModeCommand { get; set; }
        readonly ReadValue ReadValue = new ReadValue();
        private OperatingModeData requestedMode;

        public OperatingModeSelectionViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;
            OperatingModes = new ObservableCollection<OperatingModeData>();
            GetSystemModeSettings = new BackgroundWorker();
            GetSystemModeSettings.DoWork += GetSystemModeSettings_DoWork;
            GetSystemModeSettings.RunWorkerCompleted += GetSystemModeSettings_RunWorkerCompleted;
            ChangeOperatingModeCommand = new RelayCommand(() => OnChangeOperatingMode());
        }

        private void GetSystemModeSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
            ReadSystemMode();
        }

        /// <summary>
        /// Runs on the UI thread, so the offered list is rebuilt there. The applicable flags are
        /// taken at each read, after the licence flags have been decoded.
        /// </summary>
        private void GetSystemModeSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OperatingModes.Clear();
            foreach (var mode in SelectedDevice.Module.OperatingModes.Where(x => x.IsApplicable))
            {
                OperatingModes.Add(mode);
            }
            SelectedOperatingMode = SelectedDevice.Module.OperatingMode;
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
        }

        /// <summary>
        /// The reply is matched as a case-insensitive substring of the mode names, as the steady
        /// state does, so "SOURCE" selects the SOURCE entry.
        /// </summary>
        private void ReadSystemMode()
        {
            try
            {
                string mode = ReadValue.ReadString(SelectedDevice, CommandNames.SystemMode);
                SelectedDevice.Module.OperatingMode = SelectedDevice.Module.OperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(mode.ToLowerInvariant()));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error While Reading System Mode - " + ex.Message);
            }
        }

        /// <summary>
        /// Asks before changing the mode. A mode that is not applicable, or the mode already in
        /// force, is never sent.
        /// </summary>
        private void OnChangeOperatingMode()
        {
            if (SelectedOperatingMode == null || !SelectedOperatingMode.IsApplicable || SelectedOperatingMode == SelectedDevice.Module.OperatingMode)
            {
                return;
            }
            requestedMode = SelectedOperatingMode;
            DialogParameters confirmationwindowParameters = new DialogParameters();
            confirmationwindowParameters.Content = "The operating mode will change from " + SelectedDevice.Module.OperatingMode?.Name + " to " + requestedMode.Name + "." + Environment.NewLine + "Do you wish to continue?";
            confirmationwindowParameters.OkButtonContent = "Yes";
            confirmationwindowParameters.CancelButtonContent = "No";
            confirmationwindowParameters.Closed += OnConfirmationWindowClosed;
            confirmationwindowParameters.Owner = Application.Current.MainWindow;
            RadWindow.Confirm(confirmationwindowParameters);
        }

        /// <summary>
        /// Yes writes the mode and reads back what the unit took; the device view and the
        /// measurement views are then told that the mode changed. No keeps the present mode.
        /// </summary>
        private void OnConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                try
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.SystemMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + requestedMode.Name);
                    ReadSystemMode();
                    WeakReferenceMessenger.Default.Send(new OperatingModeChangedMessageItem() { Device = SelectedDevice });
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Error While Changing Operating Mode - " + ex.Message);
                }
            }
            SelectedOperatingMode = SelectedDevice.Module.OperatingMode;
        }
    }
}

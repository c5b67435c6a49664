/*
 * Backs a settings screen for one device. The constructor seeds the device's data-logging
 * interval, flag, file format, folder and writing mode, then keeps format and mode in step with
 * two option lists. Commands pick and persist a log folder, open one parameter window at a time,
 * and copy the error-check flag into the communication service. ReadSettings reads connection
 * settings on a background worker, bracketed by loading messages sent through the weak-reference
 * messenger.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public class SettingViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        private string fileName;

        /// <summary>
        /// Holds the open parameter window, or null when none is open; the Closed handler clears it
        /// so the command can open a fresh one.
        /// </summary>
        private DataLogView DataLogView;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }
        public ConnectionSettingViewModel ConnectionSettingViewModel { get; set; }

        /// <summary>
        /// Runs ConnectionSettingViewModel.ReadConnectionSettings on a thread-pool thread; its
        /// handlers are attached once in the constructor.
        /// </summary>
        BackgroundWorker readResettingsworker = new BackgroundWorker();
        public ObservableCollectionEx<OptionItem> FileFormats { get; set; }
        public ObservableCollectionEx<OptionItem> SCPI_ToDataLog { get; set; }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }
        public RelayCommand BrowseCommand { get; set; }
        public RelayCommand SelectDataToLogCommand { get; set; }
        public RelayCommand EnableErrorCheck { get; set; }

        public ObservableCollectionEx<OptionItem> FileWritingModes { get; set; }

        public SettingViewModel(DeviceModel Device)
        {

            SelectedDevice = Device;
            ConnectionSettingViewModel = new ConnectionSettingViewModel(Device);
            // Every new instance resets the logging interval to 5 and enables logging on the
            // device, overwriting whatever values it held.
            SelectedDevice.DataLoggingTimeInterval=5;
            SelectedDevice.CanDataLog = true;
            SCPI_ToDataLog = new ObservableCollectionEx<OptionItem>();
            EnableErrorCheck = new RelayCommand(() => { OnErrorCheck(); });
            BrowseCommand = new RelayCommand(() => { OnBrowseCommand(); });
            SelectDataToLogCommand = new RelayCommand(() => { OnSelectDataToLogCommand(); });
            FileFormats = new ObservableCollectionEx<OptionItem>()
            {
              new OptionItem(){Text="CSV File",IsChecked=true},
              new OptionItem(){Text="Text File"}
            };

            // The format stored on the device follows the first option: checked gives "CSV File",
            // otherwise "Text File"; both branches fill the folder the same way.
            if (FileFormats[0].IsChecked)
            {
                SelectedDevice.DataLoggingFileFormat = "CSV File";
                // A non-empty saved folder from application settings overrides the device's path;
                // only an exact empty string then gets the placeholder prompt, so a null path
                // stays null.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.DataLogFolder))
                {
                    SelectedDevice.DataLoggingFolderpath = Properties.Settings.Default.DataLogFolder;
                }

                if (SelectedDevice.DataLoggingFolderpath == string.Empty)
                {
                    SelectedDevice.DataLoggingFolderpath = "Select a folder to log the file";
                }
            }
            else
            {
                SelectedDevice.DataLoggingFileFormat = "Text File";
                if (!string.IsNullOrEmpty(Properties.Settings.Default.DataLogFolder))
                {
                    SelectedDevice.DataLoggingFolderpath = Properties.Settings.Default.DataLogFolder;
                }

                if (SelectedDevice.DataLoggingFolderpath == string.Empty)
                {
                    SelectedDevice.DataLoggingFolderpath = "Select a folder to log the file";
                }
            }


            FileWritingModes = new ObservableCollectionEx<OptionItem>();
            FileWritingModes.Add(new OptionItem() { Text = "Create New File", IsChecked = true });
            FileWritingModes.Add(new OptionItem() { Text = "Append To Last File" });

            // Writing mode follows the first option the same way: checked means "Create New File",
            // otherwise "Append To Last File".
            if (FileWritingModes[0].IsChecked)
            {
                SelectedDevice.DataLoggingFileWritingMode = "Create New File";
            }
            else
            {
                SelectedDevice.DataLoggingFileWritingMode = "Append To Last File";
            }




            // Removing each handler before adding it keeps exactly one subscription per list, so
            // one item change updates the device once.
            FileFormats.ItemPropertyChanged -= FileFormats_ItemPropertyChanged;
            FileFormats.ItemPropertyChanged += FileFormats_ItemPropertyChanged;

            SCPI_ToDataLog.ItemPropertyChanged -= SCPI_ToDataLog_ItemPropertyChanged;
            SCPI_ToDataLog.ItemPropertyChanged += SCPI_ToDataLog_ItemPropertyChanged;

            FileWritingModes.ItemPropertyChanged -= FileWritingModes_ItemPropertyChanged;
            FileWritingModes.ItemPropertyChanged += FileWritingModes_ItemPropertyChanged;

            readResettingsworker.DoWork += ReadResettingsworker_DoWork;
            readResettingsworker.RunWorkerCompleted += ReadResettingsworker_RunWorkerCompleted;

          
        }

        private void FileWritingModes_ItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Any property change on any item re-derives the mode from the first item alone, e.g.
            // unchecking "Create New File" sets "Append To Last File" whatever the second item's
            // state.
            if (FileWritingModes[0].IsChecked)
            {
                SelectedDevice.DataLoggingFileWritingMode = "Create New File";
            }
            else
            {
                SelectedDevice.DataLoggingFileWritingMode = "Append To Last File";
            }
        }






        private void SCPI_ToDataLog_ItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        private void FileFormats_ItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Mirrors the constructor's rule: only the first item's IsChecked decides between "CSV
            // File" and "Text File".
            if (FileFormats[0].IsChecked)
            {
                SelectedDevice.DataLoggingFileFormat = "CSV File";
            }
            else
            {
                SelectedDevice.DataLoggingFileFormat = "Text File";
            }

        }


        private void OnBrowseCommand()
        {

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();


            // With no saved folder the dialog starts at the device's current path if it has one;
            // otherwise the saved folder is combined with the working directory, where a rooted
            // saved path replaces it outright and a relative one such as Logs resolves beneath it.
            if(Properties.Settings.Default.DataLogFolder==string.Empty)
            {
                if (!string.IsNullOrEmpty(SelectedDevice.DataLoggingFolderpath))
                {
                    dialog.InitialDirectory = SelectedDevice.DataLoggingFolderpath;
                }
              
            }
            else
            {
                dialog.InitialDirectory = Path.Combine(Environment.CurrentDirectory, Properties.Settings.Default.DataLogFolder);
            }



            // Show the dialog
            var result = dialog.ShowDialog();


            // Check if a folder was selected
            if (!string.IsNullOrEmpty(dialog.SelectedPath))
            {
                // The choice goes both to the device and to persisted settings, so later instances
                // of this view model start from this folder.
                SelectedDevice.DataLoggingFolderpath = dialog.SelectedPath;
                Properties.Settings.Default.DataLogFolder = SelectedDevice.DataLoggingFolderpath;
                Properties.Settings.Default.Save();
            }
        }

        private void OnSelectDataToLogCommand()
        {
            // Only one window is opened at a time; while one is open, repeated commands do
            // nothing.
            if (DataLogView == null)
            {
                DataLogView = new DataLogView();
                // The window works on the same DeviceModel this view model holds.
                DataLogView.SetDataContext(SelectedDevice);
                DataLogView.Visibility = Visibility.Visible;
                DataLogView.Title = "Select Parameters for Data Log";
                DataLogView.Closed += DataLogView_Closed;
                DataLogView.ResizeMode = System.Windows.ResizeMode.NoResize;
                DataLogView.Show();
            }

        }

        private void DataLogView_Closed(object sender, EventArgs e)
        {

            DataLogView = null;
        }


        /// <summary>
        /// Clears the loading notice that ReadSettings raised, once the read has finished.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
        }

        private void ReadResettingsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            ConnectionSettingViewModel.ReadConnectionSettings();
        }

        public void ReadSettings()
        {
            // The IsBusy guard skips a request while a read is running, since starting the worker
            // again then would throw; the loading message goes out before the read starts, and
            // RunWorkerCompleted clears it.
            if (readResettingsworker.IsBusy == false)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                readResettingsworker.RunWorkerAsync();

            }
        }

        private void OnErrorCheck()
        {
            // Pushes the device's current IsDeviceErrorCheck value into the communication service
            // each time the command runs; nothing else in this class syncs the two.
            SelectedDevice.CommunicationService.ErrorCheck = SelectedDevice.IsDeviceErrorCheck;
        }
    }
}

/*
 * Lets the user assign devices to numbered groups and then builds one group device per group.
 * UpdateDeviceGroupConfigItems must run first: it makes one config row per entry in DeviceList and
 * fills the shared list of group-number choices. OnApplyGrouping then writes each row's chosen
 * number back to its device. It removes the group devices from the last apply and adds a new demo
 * group device for every number that two or more rows share. DeviceList is the shared state that
 * both methods read and OnApplyGrouping changes.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Telerik.Windows.Controls;
using DeviceCommunication.TFTP;
using DeviceCommunication;
using DeviceCommunication.DeviceConfigurationService;

namespace DCRegen.ViewModel
{
    public class ConfigureGroupingViewModel : ViewModelBase
    {
        #region ViewModel Properties

        /// <summary>
        /// One row per device, rebuilt by UpdateDeviceGroupConfigItems and read by OnApplyGrouping.
        /// </summary>
        private ObservableCollection<DeviceGroupConfigItem> _deviceGroupConfigItems;
        public ObservableCollection<DeviceGroupConfigItem> DeviceGroupConfigItems
        {
            get { return _deviceGroupConfigItems; }
            set
            {
                _deviceGroupConfigItems = value;
                OnPropertyChanged(nameof(DeviceGroupConfigItems));
            }
        }
        private ObservableCollection<DCRegenDevice> _deviceList;
        public ObservableCollection<DCRegenDevice> DeviceList
        {
            get { return _deviceList; }
            set
            {
                _deviceList = value;
                OnPropertyChanged(nameof(DeviceList));
            }
        }

        /// <summary>
        /// Group-number choices. This one instance is handed to every row, so refilling it updates
        /// the choices of all rows; -1 means no group.
        /// </summary>
        private ObservableCollection<int> _groupNumSelection;
        public ObservableCollection<int> GroupNumSelection
        {
            get { return _groupNumSelection; }
            set
            {
                _groupNumSelection = value;
                OnPropertyChanged(nameof(GroupNumSelection));
            }
        }
        private RelayCommand _applyGroupingCommand;
        public RelayCommand ApplyGroupingCommand
        {
            get { return _applyGroupingCommand; }
            set
            {
                _applyGroupingCommand = value;
                OnPropertyChanged(nameof(ApplyGroupingCommand));
            }
        }
        private MultiDeviceParameters multideviceParams;
        public MultiDeviceParameters MultiDeviceParams
        {
            get { return multideviceParams; }
            set
            {
                multideviceParams = value;
                OnPropertyChanged(nameof(MultiDeviceParams));
            }
        }

        /// <summary>
        /// Handed to the DeviceModel of each group device that is created.
        /// </summary>
        private TFTPTransfer TFTPServer;
        #endregion ViewModel Properties

        #region Constructor
        public ConfigureGroupingViewModel(ObservableCollection<DCRegenDevice> DCRegenDevices, MultiDeviceParameters MultiDeviceParameters_in, TFTPTransfer TFTPServer_in)
        {
            DeviceList = DCRegenDevices;
            MultiDeviceParams = MultiDeviceParameters_in;
            TFTPServer = TFTPServer_in;
            ApplyGroupingCommand = new RelayCommand(() => OnApplyGrouping());
            DeviceGroupConfigItems = new ObservableCollection<DeviceGroupConfigItem>();
            GroupNumSelection = new ObservableCollection<int>();
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Rows are rebuilt from DeviceList on each call, so any selection made earlier is dropped.
        /// </summary>
        public void UpdateDeviceGroupConfigItems()
        {
            DeviceGroupConfigItems.Clear();
            foreach (DCRegenDevice d in DeviceList)
            {
                    DeviceGroupConfigItem item = new DeviceGroupConfigItem();
                    item.DeviceNumber = d.Device.DeviceNo;
                    item.DeviceModel = d.Device.DeviceInfo.Model;
                    // Every row starts ungrouped, whatever GroupNumber its device already holds.
                    item.SelectedGroupNumber = -1;
                    item.GroupNumberSelection = GroupNumSelection;
                    DeviceGroupConfigItems.Add(item);
            }
            //add Group numbers
            GroupNumSelection.Clear();
            GroupNumSelection.Add(-1);
            // A group needs at least two members, so there can be at most half as many groups as
            // rows, rounded down. For example, 5 rows give the choices -1, 1 and 2.
            for (int j = 0; j < DeviceGroupConfigItems.Count / 2; j++)
            {
                GroupNumSelection.Add(j + 1);
            }
        }

        /// <summary>
        /// Group devices are removed before the rows are walked, so each apply rebuilds them from
        /// the current selection.
        /// </summary>
        public void OnApplyGrouping()
        {
            ObservableCollection<int> NewlyCreatedGroupNumbers = new ObservableCollection<int>();
            // ToList takes a copy of the matches, so removing them from DeviceList does not change
            // the sequence being looped over.
            var oldGroupDevices = DeviceList.Where(x => x.Device.IsGroupDevice).ToList();
            foreach (DCRegenDevice oldGroupDevice in oldGroupDevices)
                DeviceList.Remove(oldGroupDevice);
            foreach (DeviceGroupConfigItem item in DeviceGroupConfigItems)
            {
                // Skips a row whose device was one of the group devices just removed. Without
                // this, First below would find no match and throw.
                if (!DeviceList.Any(x => x.Device.DeviceNo == item.DeviceNumber) && oldGroupDevices.Any(x => x.Device.DeviceNo == item.DeviceNumber))
                    continue;
                // Writes the row's selection back to its device, including -1 for an ungrouped
                // device.
                DeviceList.First(x => x.Device.DeviceNo == item.DeviceNumber).Device.GroupNumber = item.SelectedGroupNumber;
                // A group device is made once per group number, and only when at least two items
                // share that number. Group devices from an earlier apply are removed first, so each
                // apply rebuilds them from the current selection.
                if (item.SelectedGroupNumber != -1 && !NewlyCreatedGroupNumbers.Contains(item.SelectedGroupNumber) && DeviceGroupConfigItems.Where(x=>x.SelectedGroupNumber == item.SelectedGroupNumber).Count()>1)
                    {
                    // Recording the number stops later rows in the same group from making a second
                    // group device.
                    NewlyCreatedGroupNumbers.Add(item.SelectedGroupNumber);
                    DCRegenDevice NewGroupDevice = new DCRegenDevice();
                    NewGroupDevice.Device = new DeviceModel(TFTPServer, ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ApplicationType, MultiDeviceParams, null);
                    NewGroupDevice.View = new DeviceView();
                    NewGroupDevice.Device.CommunicationService = new DeviceCommunicationService(true, (ConnectionSettings)null);
                    NewGroupDevice.Device.CommunicationService.SetPowerSeriesModel(DeviceDescriptionController.GetCurrentDeviceModel());
                    // The group device shares the DeviceInfo of the first member row reached for
                    // this group number.
                    NewGroupDevice.Device.DeviceInfo = DeviceList.FirstOrDefault(x => x.Device.DeviceNo == item.DeviceNumber).Device.DeviceInfo;
                    NewGroupDevice.DeviceID = Guid.NewGuid();
                    // The device number is the main view's DNo plus one.
                    NewGroupDevice.Device.DeviceNo = ApplicationContext.Instance.MainViewViewModel.DNo + 1;
                    // The group device is a demo device: its parameters come from GetSimParameters
                    // on its own communication service, not from real hardware.
                    NewGroupDevice.Device.Module.ConnectionStatusMode = ConnectionStatusEnum.DEMODEVICE;
                    NewGroupDevice.Device.isDemoDevice = true;
                    NewGroupDevice.Device.DeviceParam = NewGroupDevice.Device.CommunicationService.communication.GetSimParameters();
                    NewGroupDevice.Device.GroupNumber = item.SelectedGroupNumber;
                    // This flag is what lets the next apply find this device and remove it.
                    NewGroupDevice.Device.IsGroupDevice = true;
                    DeviceList.Add(NewGroupDevice);
                 }
            }
        }
        #endregion Public Methods
        

    }
}

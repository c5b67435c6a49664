/*
 * Models for grouping devices. DeviceGroup holds a numbered, observable set of devices with a
 * validity flag, and DeviceGroupConfigItem is one editable row that picks a group number for a
 * device from a list of choices. Both start with -1 as the group number, so a fresh object never
 * matches group 0.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace DCRegen.Models
{
    public class DeviceGroup : ObservableObject
    {
        private ObservableCollection<DCRegenDevice> _groupedDevices;
        private int _groupNumber;
        private bool _isGroupValid;
        /// <summary>
        /// Replacing the whole collection raises GroupedDevices. Adding or removing devices raises
        /// the collection's own CollectionChanged instead, which bindings also follow.
        /// </summary>
        public ObservableCollection<DCRegenDevice> GroupedDevices 
        {
            get { return _groupedDevices; }
            set { _groupedDevices = value; OnPropertyChanged("GroupedDevices"); }
        }
        public int GroupNumber 
        {
            get { return _groupNumber; }
            set { _groupNumber = value; OnPropertyChanged("GroupNumber"); }
        }
        public bool IsGroupValid 
        {
            get { return _isGroupValid; }
            set { _isGroupValid = value; OnPropertyChanged("IsGroupValid"); }  }

        /// <summary>
        /// A new group has no devices, the number -1 and is marked not valid until a caller sets
        /// these values.
        /// </summary>
        public DeviceGroup()
        {
            GroupedDevices = new ObservableCollection<DCRegenDevice>();
            GroupNumber = -1;
            IsGroupValid = false;
        }
    }

    public class DeviceGroupConfigItem : ObservableObject
    {
        private int _deviceNumber;
        private string _deviceModel;
        private int _selectedGroupNumber;
        private ObservableCollection<int> _groupNumberSelection;
        public int DeviceNumber 
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; OnPropertyChanged("DeviceNumber"); }
        }
        public string DeviceModel
        {
            get { return _deviceModel; }
            set { _deviceModel = value; OnPropertyChanged("DeviceModel"); }
        }
        public int SelectedGroupNumber 
        {
            get { return _selectedGroupNumber; }
            set { _selectedGroupNumber = value; OnPropertyChanged("SelectedGroupNumber"); }
        }
        public ObservableCollection<int> GroupNumberSelection
        { 
            get { return _groupNumberSelection; }
            set { _groupNumberSelection = value; OnPropertyChanged("GroupNumberSelection"); }
        }

        /// <summary>
        /// Starts with an empty choice list, so a bound selector shows no options until group
        /// numbers are added.
        /// </summary>
        public DeviceGroupConfigItem()
        {
            DeviceNumber = 0;
            DeviceModel = "";
            SelectedGroupNumber = -1;
            GroupNumberSelection = new ObservableCollection<int>();
        }
    }
}

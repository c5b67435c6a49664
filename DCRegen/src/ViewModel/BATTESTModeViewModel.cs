/*
 * Holds the device shown in battery-test mode; the constructor sets it, and every assignment
 * raises SelectedDevice for bound views.
 */
using DCRegen.Models;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public class BATTESTModeViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;

        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; RaisePropertyChanged("SelectedDevice"); }
        }

        public BATTESTModeViewModel(DeviceModel device)
        {
            SelectedDevice = device;
        }
    }
}

/*
 * Holds the device for the PV simulator curve parameters view. The constructor stores it through
 * SelectedDevice, whose setter raises PropertyChanged on every assignment.
 */
using DCRegen.Models;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public class PvSimCurveParametersViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;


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
            }
        }


        public PvSimCurveParametersViewModel(DeviceModel device)
        {
           SelectedDevice = device;
        }
    }
}

/*
 * Holds the device shown by the PVSIM mode view and provides Reload and Apply Changes commands,
 * created in the constructor as RelayCommands that call ReloadArray and ApplyChangesArray.
 * SelectedDevice raises PropertyChanged on every set, even when the value is unchanged, including
 * the assignment in the constructor.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public class PVSIMModeViewModel : ViewModelBase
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

        public RelayCommand ReloadCommand { get; set; }

        public RelayCommand ApplyChangesCommand { get; set; }

        public PVSIMModeViewModel(DeviceModel device)
        {
            SelectedDevice = device;
            ReloadCommand = new RelayCommand(() =>
            {
                ReloadArray();
            });
            ApplyChangesCommand = new RelayCommand(() =>
            {
                ApplyChangesArray();
            });
        }

        private void ApplyChangesArray()
        {
            
        }

        private void ReloadArray()
        {
           
        }
    }
}

/*
 * Wraps a single device for a source-mode view, exposing it as SelectedDevice and raising a change
 * notification whenever that device is replaced.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public class SourceModeViewModel : ViewModelBase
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

        public SourceModeViewModel(DeviceModel device)
        {
            SelectedDevice = device;
        }
    }
}

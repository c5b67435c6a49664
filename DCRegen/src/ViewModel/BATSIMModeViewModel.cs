/*
 * Wraps one DeviceModel so a view can bind to it, with a change notification raised each time the
 * device is replaced.
 */
namespace DCRegen.ViewModel
{
    using DCRegen.Models;
    using Telerik.Windows.Controls;
    public class BATSIMModeViewModel : ViewModelBase
    {
        #region Variables
        private DeviceModel _selectedDevice;
        #endregion

        #region Properties
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            // No equality check comes before the notification, so assigning the same device again
            // still raises it.
            set { _selectedDevice = value; RaisePropertyChanged(nameof(SelectedDevice)); }
        }

        #endregion

        #region CTOR
        public BATSIMModeViewModel(DeviceModel device)
        {
            SelectedDevice = device;
        }
        #endregion
    }
}

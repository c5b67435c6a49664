/*
 * Exposes the DeviceModel passed to its constructor as a bindable property that announces each
 * replacement through the Telerik view-model base.
 */
namespace DCRegen.ViewModel
{
    using DCRegen.Models;
    using Telerik.Windows.Controls;
    public class BatSimTableDataViewModel : ViewModelBase
    {
        #region Variables
        private DeviceModel _selectedDevice;
        #endregion

        #region Properties
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; RaisePropertyChanged(nameof(SelectedDevice)); }
        }
        #endregion

        #region CTOR
        public BatSimTableDataViewModel(DeviceModel device)
        {
            // This goes through the setter rather than the field, and a null device is stored
            // without any check.
            SelectedDevice = device;
        }
        #endregion
    }
}

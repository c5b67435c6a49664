/*
 * Carries the DeviceModel given at construction and lets bound views follow later replacements of
 * it through property-change notification.
 */
namespace DCRegen.ViewModel
{
    using DCRegen.Models;
    using Telerik.Windows.Controls;
    public class BatTestConfigParamsViewModel : ViewModelBase
    {
        #region Variables
        private DeviceModel _selectedDevice;
        #endregion

        #region Properties
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            // The notified name comes from nameof, so renaming SelectedDevice keeps the
            // notification string in step with the property.
            set { _selectedDevice = value; RaisePropertyChanged(nameof(SelectedDevice)); }
        }
        #endregion

        #region CTOR
        public BatTestConfigParamsViewModel(DeviceModel device)
        {
            SelectedDevice = device;
        }
        #endregion
    }
}

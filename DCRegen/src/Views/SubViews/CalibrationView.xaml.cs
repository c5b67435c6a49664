/*
 * Code-behind for a calibration panel. SetDataContext builds a CalibrationViewModel for the device
 * and exposes the view model's SelectedDevice through this view's SelectedDevice property, and
 * calibration type selection changes are forwarded to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using DCRegen.Models;
using DCRegen.ViewModel;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for CalibrationView.xaml
    /// </summary>
 
                  
      public partial class CalibrationView : UserControl
    {
        private CalibrationViewModel viewModel;
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }
        public CalibrationView()
        {
            InitializeComponent();
        }
        
        public void SetDataContext(DeviceModel Device)
        {
            DataContext = viewModel = new CalibrationViewModel(Device);
            // Takes the device from the view model rather than from the argument, so the property
            // mirrors what the view model holds.
            SelectedDevice = viewModel.SelectedDevice;
        }

        /// <summary>
        /// Uses viewModel without a null check, so SetDataContext must run before this list raises
        /// SelectionChanged.
        /// </summary>
        private void SelectedCalibrationTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.CalibrationTypeChanged();
        }
    }
}

/*
 * Code-behind for the battery-test steady-state panel. SetDataContext creates a new
 * BATTESTModeViewModel for the device on every call. canAccess is true only between Loaded and
 * Unloaded, and the list-box handlers use it so that they forward changes to the view model only
 * while the control is loaded. The charge-type handler also forwards changes when more than one
 * device is selected in the main view.
 */
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;
using DCRegen.Models;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// Interaction logic for BATTESTMode.xaml
    /// </summary>
    public partial class BATTESTMode : UserControl
    {
        /// <summary>
        /// Starts false, so selection changes raised while the XAML initializes are ignored.
        /// </summary>
        private bool canAccess = false;
        public BATTESTModeViewModel viewmodel { get; set; }
        public BATTESTMode()
        {
            InitializeComponent();
            this.Loaded += BATTESTMode_Loaded;
            Unloaded += BATTESTMode_Unloaded;
        }

        private void BATTESTMode_Unloaded(object sender, RoutedEventArgs e)
        {
            canAccess = false;
        }

        private void BATTESTMode_Loaded(object sender, RoutedEventArgs e)
        {
            canAccess = true;
        }

        public void SetDataContext(DeviceModel device)
        {
            this.DataContext = viewmodel = new BATTESTModeViewModel(device);
        }

        private void UpdateUIListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
                // Both calls are skipped when DataContext is null.
                viewmodel?.BatteryTestMode_PropertyChanged();
                if(viewmodel != null)
                    viewmodel.UpdateBatteryTestModeListBox();
            }
        }

        private void TerminationCurrentEnable_Click(object sender, RoutedEventArgs e)
        {
            SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
        }

        private void ChargeType_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var SelectedDeviceList = ApplicationContext.Instance.MainViewViewModel.SelectedDeviceList;
            // With more than one device selected, the change is forwarded even while the control
            // is not loaded; for example, a Count of 2 passes when canAccess is false.
            if (canAccess || SelectedDeviceList.Count > 1)
            {

                SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
                viewmodel?.onBatteryChargeTypeChanged();
            }
        }
    }
}

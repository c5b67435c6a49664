/*
 * Code-behind for the battery-simulation steady-state panel. SetDataContext creates its
 * BATSIMModeViewModel once and ignores null devices and later calls. The Loaded handler sets
 * canAccess, so model-list selection changes reach the view model only after the control has
 * loaded. A side-panel button toggles between the model view and the settings page, and tab
 * changes are sent through WeakReferenceMessenger with the selected device's number.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// Interaction logic for BATSIMMode.xaml
    /// </summary>
    public partial class BATSIMMode : UserControl
    {
        /// <summary>
        /// Stays false until Loaded fires, so selection events raised while the XAML initializes
        /// the list box don't trigger a mode change.
        /// </summary>
        private bool canAccess;

        /// <summary>
        /// When true, the settings page is visible and Model is collapsed; when false, the reverse.
        /// </summary>
        private bool ModelVisible;
        private bool OutputSettingsVisible;
        private bool CutoffSettingsVisible;
        public BATSIMModeViewModel viewmodel { get; set; }
        public BATSIMMode()
        {
            InitializeComponent();
            // The settings page starts hidden to match ModelVisible's default of false.
            SettingsPage.Visibility = Visibility.Collapsed;
            Loaded += BATSIMMode_Loaded;
        }

        public void SetDataContext(DeviceModel device)
        {
            if (device == null)
                return;
            // Only the first non-null device creates the view model; later calls keep the existing
            // one and its bindings.
            if (viewmodel == null)
                this.DataContext = viewmodel = new BATSIMModeViewModel(device);
        }

        private void BATSIMMode_Loaded(object sender, RoutedEventArgs e)
        {
            canAccess = true;

            var viewmodel = (SteadyStateViewModel)DataContext;
        }

        private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
            // DeviceNo is taken from the data context's selected device, so recipients can tell
            // which device's tab changed.
            WeakReferenceMessenger.Default.Send(new BatterySimTabChangedBoxMessageItem
            {
                DeviceNo = viewmodel.SelectedDevice.DeviceNo
            });
        }

        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
        }

        private void chart1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
        }

        private void SidePanel_Click(object sender, RoutedEventArgs e)
        {
            if (ModelVisible == false)
            {
                ModelVisible = true;
                Model.Visibility = Visibility.Collapsed;
                SettingsPage.Visibility = Visibility.Visible;
            }
            else
            {
                ModelVisible = false;
                Model.Visibility = Visibility.Visible;
                SettingsPage.Visibility = Visibility.Collapsed;
            }
        }
        private void batsimmodels_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                SteadyStateViewModel viewmodel = (SteadyStateViewModel)DataContext;
                viewmodel?.onBatterySimModeChanged();
                // After the mode change, BatteryParams is reset to its first entry.
                BatteryParams.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Every selection change sets the tab control back to its first tab.
        /// </summary>
        private void RadTabControl_SelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            (sender as Telerik.Windows.Controls.RadTabControl).SelectedIndex = 0;
        }
    }
}

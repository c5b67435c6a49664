/*
 * Code-behind for a device's PONS settings panel. SetDataContext builds the view model and exposes
 * its device through SelectedDevice. Loaded reads the settings when PONS is the selected tab, and
 * list selection changes are passed to the view model. A theme change message flags the following
 * loads so the device is not re-read. canAccess starts false and is set on the first Loaded that
 * gets past the isLoaded check, after which the slew list handlers forward changes.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for PonsConfigurationView.xaml
    /// </summary>
    public partial class PonsConfigurationView : UserControl
    {
        private PonsConfigurationViewModel viewmodel { get; set; }
        private DeviceModel _selectedDevice ;

        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }

        private bool isThemeChange;
        private bool isLoaded = true;
        private bool canAccess = false;
        public PonsConfigurationView()
        {
            this.Loaded += PonsSettings_Loaded;
            InitializeComponent();
            WeakReferenceMessenger.Default.Register<ThemeChangedMessageItem>(this, (ob, item) =>
            {
                this.OnThemeChange();
            });
        }

        private void OnThemeChange()
        {
            // When PONS is selected, the next Loaded is held back and the one after it skips the
            // read. On other tabs the read is skipped on the next Loaded when the device lists a
            // PONS tab.
            if (viewmodel.SelectedDevice.SelectedTab == "PONS")
            {
                isThemeChange = true;
                isLoaded = false;
            }
            else
            {
                isThemeChange = viewmodel.SelectedDevice.AvailableTabs.Contains("PONS");
                isLoaded = true;
            }
        }
        public void SetDataContext(DeviceModel Device)
        {
            DataContext = viewmodel = new PonsConfigurationViewModel(Device);
            // Taken from the view model, so it holds the device that the view model keeps.
            SelectedDevice = viewmodel.SelectedDevice;
        }

        private void PonsSettings_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                if (!isThemeChange)
                {
                    if(viewmodel.SelectedDevice.SelectedTab == "PONS")
                        viewmodel.ReadSettings();
                }
                // Also set when a theme change skipped the read, so the slew lists answer the
                // user from the first load.
                canAccess = true;
                isThemeChange = false;
            }
            // Reset on every Loaded, so a theme change on the PONS tab holds back only one load.
            isLoaded = true;
        }
        private void UpdateUIListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Not gated by canAccess, unlike the two slew lists below.
            viewmodel.UpdateUIListBoxSettings();
        }

        private void PONS_slewMode_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewmodel.OnSlewModeChanged();
        }

        private void PONS_slewType_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)        
                viewmodel.OnSlewTypeChanged();
        }
    }
}

/*
 * Code-behind for a device configuration panel. It builds its view model from a device, reads
 * settings from that device when the panel loads on the Configuration or GeneralConfiguration tab,
 * and passes list selection changes to the view model's matching UI update methods. A theme change
 * message from the weak-reference messenger marks the following loads so they do not re-read the
 * device. Unloaded clears canAccess, and each Loaded sets it once a first load has completed; it
 * gates the output-sense and slew list handlers. SetDataContext must be called before any message,
 * load or selection handler runs, since these handlers dereference the view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        /// <summary>
        /// Created by SetDataContext and also set as the DataContext for bindings.
        /// </summary>
        private ConfigurationViewModel viewmodel;
        /// <summary>
        /// When isLoaded is false, the next Loaded only sets it back to true. When isThemeChange is
        /// set, a Loaded skips the device read and clears it. canAccess is false until the first
        /// Loaded that is not skipped. Unloaded sets it false, and every later Loaded sets it true
        /// again.
        /// </summary>
        private bool isThemeChange;
        private bool isLoaded = true;
        private bool canAccess = false;
        /// <summary>
        /// Stays true after the first Loaded that gets past the isLoaded check. It is copied into
        /// canAccess on each Loaded, so a reload after Unloaded opens the gated handlers again
        /// without a new read.
        /// </summary>
        private bool hasReadOnce = false;
        public ConfigurationView()
        {
            
            InitializeComponent();
            // The handler only changes flags; whether the device is read is decided on the next
            // Loaded.
            WeakReferenceMessenger.Default.Register<ThemeChangedMessageItem>(this, (ob, item) =>
            {
                this.OnThemeChange();
            });
            this.Unloaded += ConfigurationView_Unloaded;
        }

        private void ConfigurationView_Unloaded(object sender, RoutedEventArgs e)
        {
            canAccess = false;
        }

        private void OnThemeChange()
        {
            // Example: the theme changes while Configuration is selected, so isThemeChange=true
            // and isLoaded=false. The next Loaded only sets isLoaded back to true. The one after
            // that skips the read, sets hasReadOnce and clears isThemeChange.
            if (viewmodel.SelectedDevice.SelectedTab == "Configuration")
            {
                isThemeChange = true;
                isLoaded = false;
            }
            else
            {
                // On another tab the next Loaded runs the block, but it still skips the read when
                // this device lists a Configuration tab.
                isThemeChange = viewmodel.SelectedDevice.AvailableTabs.Contains("Configuration");
                isLoaded = true;
            }
        }
        public void SetDataContext(DeviceModel Device) => DataContext = viewmodel = new ConfigurationViewModel(Device);
        private void Configuration_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                if (!isThemeChange)
                {
                    // GeneralConfiguration also triggers a read, though OnThemeChange only checks
                    // Configuration.
                    if (viewmodel.SelectedDevice.SelectedTab == "Configuration" || viewmodel.SelectedDevice.SelectedTab == "GeneralConfiguration")
                        viewmodel.Read();
                }
                // Also set when a theme change skipped the read, so the gated lists answer the
                // user from the first load.
                hasReadOnce = true;
                isThemeChange = false;
            }
            isLoaded = true;
            // Runs on every Loaded, including one held back by isLoaded. After Unloaded, the gated
            // handlers open again as soon as the view loads, provided one load has completed.
            canAccess = hasReadOnce;
        }

        private void VoltExtRefModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.VoltExtRefModesUIUpdate();
        }

        private void VoltExtRefSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.VoltExtRefSourceUIUpdate();
        }

        /// <summary>
        /// Gated so that selection changes raised before the first completed load, or after
        /// Unloaded, do not call the view model.
        /// </summary>
        private void OutputSenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewmodel.OutputSensesUIUpdate();
        }

        private void PolarityState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.PolarityStateUIUpdate();
        }

        private void IsolationPolRelay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.IsolationPolRelayUIUpdate();
        }

        private void CurrExtRefMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.CurrExtRefModeUIUpdate();
        }

        private void CurrExtRefSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.CurrExtRefSourceUIUpdate();
        }

        private void RemoteInhibitMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.RemoteInhibitModeUIUpdate();
        }

        private void RemoteInhibitType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.RemoteInhibitTypeUIUpdate();
        }

        private void RemoteInhibitState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.RemoteInhibitStateUIUpdate();
        }

        private void OVPExtRefModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.OVPExtRefModesUIUpdate();
        }

        private void button_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Same canAccess gate as the output-sense list.
        /// </summary>
        private void slewMode_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewmodel.SlewModeUIUpdate();
        }

        private void slewType_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewmodel.SlewTypeUIUpdate();
        }

        private void ParallelOperatingModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel.ParallelOperatingModeUIUpdate();
        }
    }
}

/*
 * Connects a profile settings panel to its view model: SetDataContext builds the view model for a
 * device, Loaded asks it to read settings when the "PROFILE" tab is shown, and Unloaded tells it
 * the view left. A theme-change message sets two flags so that the Loaded events that follow skip
 * the settings read. Combo-box handlers pass selection changes on, most of them only after the
 * first Loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Telerik.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for PVSIMProfileView.xaml
    /// </summary>
    public partial class PVSIMProfileView : UserControl
    {
        /// <summary>
        /// Set only by SetDataContext; the Loaded handler and OnThemeChange use it without a null
        /// check, so SetDataContext must run before either.
        /// </summary>
        private ViewModel.PVSIMProfileViewModel viewmodel { get; set; }

        bool isThemeChange = false;
        private bool isLoaded = true;
        /// <summary>
        /// Stays false until the first Loaded, so selection changes raised while the bindings first
        /// fill the combo boxes do not reach the view model.
        /// </summary>
        private bool canAccess = false;

        public PVSIMProfileView()
        {
            InitializeComponent();
            this.Loaded += PVSIMProfileView_Loaded;
           
            WeakReferenceMessenger.Default.Register<Models.ThemeChangedMessageItem>(this, (ob, item) =>
            {
                OnThemeChange();
            });
            this.Unloaded += PVSIMProfileView_Unloaded;
        }

        private void PVSIMProfileView_Unloaded(object sender, RoutedEventArgs e)
        {
            viewmodel?.onUnLoaded();
        }

        private void PVSIMProfileView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                // Only the "PROFILE" tab triggers a read; the flag is cleared in both cases, so
                // only one Loaded is skipped per theme-change flag.
                if (!isThemeChange && viewmodel.SelectedDevice.SelectedTab == "PROFILE")
                    viewmodel.ReadSettings();
                isThemeChange = false;
            }
            isLoaded = true;
            canAccess = true;
        }
        private void OnThemeChange()
        {
            // On the visible tab both flags are set: the next Loaded skips the whole block and
            // only restores isLoaded, and the one after it skips the read and clears
            // isThemeChange.
            if (viewmodel.SelectedDevice.SelectedTab == "PROFILE")
            {
                isThemeChange = true;
                isLoaded = false;
            }
            else
            {
                // On another tab the flag is set only if this view is one of the device's tabs, so
                // its next Loaded skips one read.
                isThemeChange = viewmodel.SelectedDevice.AvailableTabs.Contains("PROFILE");
                isLoaded = true;
            }
        }

        public void SetDataContext(Models.DeviceModel Device)
        {
            this.DataContext = viewmodel = new ViewModel.PVSIMProfileViewModel(Device);
        }

        private void ProfileModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        private void ProfileCurveTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewmodel?.onPVSimProfileCurveTypeChanged();
        }

        /// <summary>
        /// Unlike the other handlers, this is not gated by canAccess.
        /// </summary>
        private void ProfileSNLCurve_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewmodel?.OnCurveSelectionChanged();

        }

      private void IrradianceProfileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                var profileTypeBox = (Telerik.Windows.Controls.RadComboBox)sender;
                // With no selection, null is passed on rather than a string.
                viewmodel?.OnIrradianceProfileSelectionChanged(profileTypeBox.SelectedItem?.ToString());
            }
                
        }
    }
}

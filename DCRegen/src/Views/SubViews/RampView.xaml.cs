/*
 * Connects a ramp settings panel to its view model and handles theme changes in the same way as
 * the profile view, but keyed on the "RAMP" tab. SetDataContext builds the view model and copies
 * its device into SelectedDevice. Loaded reads settings unless a theme change flagged it, and
 * Unloaded calls the view model's unload step.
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
    /// Interaction logic for RampView.xaml
    /// </summary>
    public partial class RampView : UserControl
    {
        /// <summary>
        /// Set only by SetDataContext; OnThemeChange and the Loaded handler dereference it
        /// directly, so SetDataContext must be called first.
        /// </summary>
        private ViewModel.RampViewModel viewmodel { get; set; }
        bool isThemeChange = false;
        private bool isLoaded = true;
        public RampView()
        {
            
            InitializeComponent();
            this.Loaded += RampSettings_Loaded;
            this.Unloaded += RampView_Unloaded;
            // The messenger holds this view through a weak reference, so the registration does not
            // by itself keep the view alive.
            WeakReferenceMessenger.Default.Register<Models.ThemeChangedMessageItem>(this, (ob, item) =>
            {
                OnThemeChange();
            });
        }
        private void OnThemeChange()
        {
            // Visible tab: the next Loaded skips its block entirely, and the one after it skips
            // the read and clears the flag, for two skipped reads.
            if (viewmodel.SelectedDevice.SelectedTab == "RAMP")
            {
                isThemeChange = true;
                isLoaded = false;
            }
            else
            {
                // Hidden tab: the read on the next Loaded is skipped only if the device offers a
                // "RAMP" tab at all.
                isThemeChange = viewmodel.SelectedDevice.AvailableTabs.Contains("RAMP");
                isLoaded = true;
            }
        }
        private void RampSettings_Loaded(object sender, RoutedEventArgs e)
        {
           

            if (isLoaded)
            {
                if (!isThemeChange && viewmodel.SelectedDevice.SelectedTab == "RAMP")
                    viewmodel.ReadSettings();
                isThemeChange = false;
            }
            // Always reset, so a skipped block lasts for only one Loaded event.
            isLoaded = true;
        }

        private void RampView_Unloaded(object sender, RoutedEventArgs e)
        {
            viewmodel?.UnloadRampSettings();
        }

        Models.DeviceModel _selectedDevice;
        public Models.DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set 
            { 
                _selectedDevice = value;
            }
        }


        public void SetDataContext(Models.DeviceModel Device)
        {
            this.DataContext = viewmodel = new ViewModel.RampViewModel(Device);
            // Takes the device from the view model rather than the argument, so it matches
            // whatever the view model keeps.
            this.SelectedDevice = viewmodel.SelectedDevice;
        }



        private void ToVoltage_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
           
        }

        private void FromVoltage_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
           
        }

        private void ToCurrent_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
          
        }

        private void FromCurrent_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            
        }
    }
}

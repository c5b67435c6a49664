/*
 * Hosts the operating mode selection panel for one device and starts a background read of its
 * system mode settings when the panel loads while its tab is selected. SetDataContext creates the
 * view model, and it must run before a theme change message or a Loaded event arrives, because
 * both handlers read the view model. A theme change received through the weak messenger sets
 * isLoaded and isThemeChange so that the next Loaded event skips the read once.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Properties;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for OperatingModeSelection.xaml
    /// </summary>
    public partial class OperatingModeSelection : UserControl
    {
        OperatingModeSelectionViewModel viewmodel;
        bool isLoaded = true;
        internal Settings ApplicationSettings { get; set; }
        bool isThemeChange;
        public OperatingModeSelection()
        {
            this.InitializeComponent();
            ApplicationSettings = Settings.Default;
            Loaded += OperatingModeSelection_Loaded;
            WeakReferenceMessenger.Default.Register<ThemeChangedMessageItem>(this, (ob, item) =>
            {
                OnThemeChange();
            });
            // Upper-casing both sides makes the match ignore case: Standard, PvSim and Battery
            // give 220, All gives 280, and any other type keeps the current height.
            if (ApplicationSettings.ApplicationType.ToUpper() == "Standard".ToUpper())
                OperatingMode.Height = 220;

            else if(ApplicationSettings.ApplicationType.ToUpper() == "PvSim".ToUpper())
                OperatingMode.Height = 220;

            else if (ApplicationSettings.ApplicationType.ToUpper() == "Battery".ToUpper())
                OperatingMode.Height = 220;

            else if (ApplicationSettings.ApplicationType.ToUpper() == "All".ToUpper())
                OperatingMode.Height = 280;
        }


        private void OnThemeChange()
        {
            if(viewmodel.SelectedDevice.SelectedTab == "Operating Mode Selection")
            {
                isThemeChange = true;
                isLoaded = false;
            }
            else
            {
                isThemeChange = viewmodel.SelectedDevice.AvailableTabs.Contains("Operating Mode Selection");
                isLoaded = true;
            }
        }

        private void OperatingModeSelection_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                // The IsBusy check keeps RunWorkerAsync from being started again while a read is
                // still running.
                if (!isThemeChange && viewmodel.SelectedDevice.SelectedTab == "Operating Mode Selection" && !viewmodel.GetSystemModeSettings.IsBusy)
                {
                    viewmodel.GetSystemModeSettings.RunWorkerAsync();
                }
                // Cleared after one skipped load, so the next ordinary Loaded reads again.
                isThemeChange = false;
            }
            isLoaded = true;
        }

        public void SetDataContext(DeviceModel Device)
        {
            this.DataContext = viewmodel = new OperatingModeSelectionViewModel(Device);
        }
    }
}

/*
 * Hosts the settings panel for one device: SetDataContext builds a SettingViewModel from the given
 * DeviceModel and makes it both the public viewmodel property and the binding source, and the
 * Loaded handler clears the theme-change flag.
 */
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;
using DCRegen.Models;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// SettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingView : UserControl
    {
        private bool isThemeChange = false;
        private bool isLoaded = true;
        public SettingViewModel viewmodel { get; set; }
        public SettingView()
        {
            InitializeComponent();
        }
        public void SetDataContext(DeviceModel Device)
        {
            // Each call replaces the previous view model, so bindings switch to the device passed
            // most recently.
            this.DataContext = viewmodel = new SettingViewModel(Device);
        }
        private void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                isThemeChange = false;
            }
            isLoaded = true;
        }
    }
}

/*
 * Code-behind for a connection settings panel whose SetDataContext creates a
 * ConnectionSettingViewModel for the device, sets it as DataContext and keeps it in the public
 * viewmodel field for callers outside the view.
 */
using System.Windows;
using System.Windows.Controls;
using DCRegen.Models;
using DCRegen.ViewModel;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for ConnectionSettingView.xaml
    /// </summary>
    public partial class ConnectionSettingView : UserControl
    {
        public ConnectionSettingViewModel viewmodel;
        public ConnectionSettingView()
        {
            InitializeComponent();
        }
        public void SetDataContext(DeviceModel Device)
        {
            this.DataContext = viewmodel = new ConnectionSettingViewModel(Device);
        }
        private void Connectionsetting_Loaded(object sender, RoutedEventArgs e)
        {

        }
        

    }
}

using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for BatSimConfigView.xaml
    /// </summary>
    public partial class BatSimConfigView : UserControl
    {
        BatSimConfigViewModel viewmodel;

        public BatSimConfigView()
        {
            InitializeComponent();
            Loaded += BatSimConfigView_Loaded;
        }

        public void SetDataContext(DeviceModel Device)
        {
            this.DataContext = viewmodel = new BatSimConfigViewModel(Device, this);
        }

        /// <summary>
        /// The profiles, the selected profile's settings and its table are read from the device
        /// each time the tab is shown.
        /// </summary>
        private void BatSimConfigView_Loaded(object sender, RoutedEventArgs e)
        {
            viewmodel?.ReadSettings();
        }
    }
}

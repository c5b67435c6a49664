using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for BatTestConfigView.xaml
    /// </summary>
    public partial class BatTestConfigView : UserControl
    {
        BatTestConfigViewModel viewmodel;

        public BatTestConfigView()
        {
            InitializeComponent();
            Loaded += BatTestConfigView_Loaded;
        }

        public void SetDataContext(DeviceModel Device)
        {
            this.DataContext = viewmodel = new BatTestConfigViewModel(Device);
        }

        /// <summary>
        /// The configurations and limits are read from the device each time the tab is shown.
        /// </summary>
        private void BatTestConfigView_Loaded(object sender, RoutedEventArgs e)
        {
            viewmodel?.ReadSettings();
        }
    }
}

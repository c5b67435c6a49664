using System.Windows;
using DCRegen.Models;
using DCRegen.ViewModel;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for FirmwareVersionsDataView.xaml: the device's firmware versions and
    /// last calibration date, read by its view model when the window is created.
    /// </summary>
    public partial class FirmwareVersionsDataView : Window
    {
        public FirmwareVersionsDataViewModel viewmodel { get; set; }

        public FirmwareVersionsDataView(DeviceModel Device)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = viewmodel = new FirmwareVersionsDataViewModel(Device);
        }
    }
}

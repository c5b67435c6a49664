using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;

namespace DCRegen.Views
{
    /// <summary>
    /// Interaction logic for ImportSamWindow.xaml: picks a module from the SAM libraries for the
    /// SNL curve parameters of the device.
    /// </summary>
    public partial class ImportSamWindow : Window
    {
        public ImportSamWindow(DeviceModel device)
        {
            InitializeComponent();
            DataContext = new ImportSamWindowViewModel(device, this);
        }
    }
}

using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;

namespace DCRegen.Views
{
    /// <summary>
    /// Interaction logic for CreateIrradianceProfileWindow.xaml: the step list editor and chart of
    /// a new irradiance profile. The view model is created after InitializeComponent because it
    /// hooks the IrradianceListEditor grid.
    /// </summary>
    public partial class CreateIrradianceProfileWindow : Window
    {
        public CreateIrradianceProfileWindow(DeviceModel device)
        {
            InitializeComponent();
            DataContext = new CreateIrradianceProfileWindowViewModel(device, this);
        }
    }
}

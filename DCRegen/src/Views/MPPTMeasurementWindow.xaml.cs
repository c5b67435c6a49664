using DCRegen.Models;
using System.Windows;

namespace DCRegen.Views
{
    /// <summary>
    /// Interaction logic for MPPTMeasurementWindow.xaml: a window around the MPPT measurement view
    /// of one device.
    /// </summary>
    public partial class MPPTMeasurementWindow : Window
    {
        public MPPTMeasurementWindow(DeviceModel device)
        {
            InitializeComponent();
            MPPTView.SetDataContext(device);
        }
    }
}

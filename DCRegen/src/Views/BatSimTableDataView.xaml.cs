using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;

namespace DCRegen.Views
{
    /// <summary>
    /// Window with the battery simulator's table data of a device, opened from the Steady State
    /// tab (SteadyStateViewModel.OnViewBatSimTableData).
    /// </summary>
    public partial class BatSimTableDataView : Window
    {
        public BatSimTableDataViewModel viewmodel { get; set; }

        public BatSimTableDataView(DeviceModel device)
        {
            InitializeComponent();
            this.DataContext = viewmodel = new BatSimTableDataViewModel(device);
        }
    }
}

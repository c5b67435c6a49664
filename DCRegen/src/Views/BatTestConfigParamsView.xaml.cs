using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;

namespace DCRegen.Views
{
    /// <summary>
    /// Window with the battery test configuration of a device, opened from the Steady State tab
    /// (SteadyStateViewModel.OnViewBatTestCongigData).
    /// </summary>
    public partial class BatTestConfigParamsView : Window
    {
        public BatTestConfigParamsViewModel viewmodel { get; set; }

        public BatTestConfigParamsView(DeviceModel device)
        {
            InitializeComponent();
            this.DataContext = viewmodel = new BatTestConfigParamsViewModel(device);
        }
    }
}

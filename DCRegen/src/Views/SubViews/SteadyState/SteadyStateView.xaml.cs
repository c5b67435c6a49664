using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// The Steady State tab of a device view: output, measurements and the common commands, with
    /// the view of the operating mode below them. That view is the DataTemplate the view model
    /// selects (ContentControlDataTemplate), and it gets the view model as its DataContext.
    /// </summary>
    public partial class SteadyStateView : UserControl
    {
        public SteadyStateViewModel viewmodel { get; set; }

        public SteadyStateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is created once, like the mode views' own view models, so selecting the
        /// same device again does not start a second status loop. view is the device view the
        /// view model may show in its own window.
        /// </summary>
        public void UpdateDataContext(DeviceModel device, UserControl view)
        {
            if (device == null)
                return;
            if (viewmodel == null)
                this.DataContext = viewmodel = new SteadyStateViewModel(device, view);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views
{
    /// <summary>
    /// Window that shows a device view on its own, opened by the Steady State tab
    /// (SteadyStateViewModel.OnSelectedDeviceCommand). The view is released when the window
    /// closes, so it can be shown again elsewhere.
    /// </summary>
    public partial class ContentControl : Window
    {
        public ContentControl(UserControl view)
        {
            InitializeComponent();
            DeviceContent.Content = view;
            Closed += ContentControl_Closed;
        }

        private void ContentControl_Closed(object sender, EventArgs e)
        {
            DeviceContent.Content = null;
        }
    }
}

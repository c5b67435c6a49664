using DCRegen.Models;
using DCRegen.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views
{
    /// <summary>
    /// Interaction logic for MeasurementWindow.xaml
    /// </summary>
    public partial class MeasurementWindow : Window
    {
        public MeasuremenetWindowViewModel ViewModel;

        public MeasurementWindow(ObservableCollection<DCRegenDevice> devices)
        {
            this.InitializeComponent();
            this.DataContext = ViewModel = new MeasuremenetWindowViewModel(devices);
            this.Closing += MeasurementWindow_Closing;
            this.Closed += MeasurementWindow_Closed;
        }

        /// <summary>
        /// Closing is cancelled and the window hidden, so the main view model can show this
        /// instance again; the table and the graphs keep their readings meanwhile.
        /// </summary>
        private void MeasurementWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Reached only when the program shuts down, where closing cannot be cancelled: the table
        /// and graph timers are stopped.
        /// </summary>
        private void MeasurementWindow_Closed(object sender, EventArgs e)
        {
            ViewModel.OnCloseWindow();
        }

        private void CloseGraph_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.Tag is UserControl graph)
            {
                ViewModel.OnCloseGraphCommand(graph);
            }
        }
    }
}

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DCRegen.Models;
using DCRegen.ViewModel;

namespace DCRegen
{
    /// <summary>
    /// The main window: the connection pane, the connected devices, the selected device's view and
    /// the message panel. Its DataContext is the MainViewViewModel that App creates.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every device selected in the list is handed to the view model, so several selected
        /// devices switch it to multi-device mode.
        /// </summary>
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is MainViewViewModel viewModel)
            {
                viewModel.UpdateSelectedDevices(new ObservableCollection<DCRegenDevice>(DeviceList.SelectedItems.Cast<DCRegenDevice>()));
            }
        }
    }
}

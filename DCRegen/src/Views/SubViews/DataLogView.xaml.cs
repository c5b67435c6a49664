/*
 * Data log dialog window whose SetDataContext binds a DataLogViewModel built for the given device;
 * the OK and Cancel buttons both just close the window and set no dialog result here.
 */
using System.Windows;
using DCRegen.ViewModel;
using DCRegen.Models;
namespace DCRegen.Views.SubViews
{

    /// <summary>
    /// Interaction logic for DataLogView.xaml
    /// </summary>
    public partial class DataLogView : Window
    {
        public DataLogViewModel viewmodel { get; set; }

        public DataLogView()
        {
            InitializeComponent();
        }

        public void SetDataContext(DeviceModel Device)
        {
            DataContext = viewmodel = new DataLogViewModel(Device);
        }

        private void OK_RadButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Cancel_RadButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

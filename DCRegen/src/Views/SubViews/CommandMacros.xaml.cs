using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows.Controls;

namespace DCRegen.Views
{
    /// <summary>
    /// Interaction logic for CommandMacros.xaml
    /// </summary>
    public partial class CommandMacros : UserControl
    {
        private CommandMacrosViewModel viewModel;

        public CommandMacros()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The view model works on this view's grid (current row, selection, scrolling), so the
        /// grid is handed to it here.
        /// </summary>
        public void SetDataContext(DeviceModel Device)
        {
            this.DataContext = viewModel = new CommandMacrosViewModel(Device);
            viewModel.CommandListBox = CommandListBox;
            this.Loaded += viewModel.view_Loaded;
        }
    }
}

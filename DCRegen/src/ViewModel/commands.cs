/*
 * Holds one command string; each time it is set, it raises a change notification and then asks the
 * owning CommandMacrosViewModel to refresh its file name.
 */
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{

    public class commands : ViewModelBase
    {
        private CommandMacrosViewModel CommandMacroviewModel;
        public commands(CommandMacrosViewModel viewModel)
        {
             CommandMacroviewModel = viewModel;
        }
        private string _scpicommand;
        public string ScpiCommand
        {
            get { return _scpicommand; }
            set
            {
                _scpicommand = value;
                RaisePropertyChanged(nameof(ScpiCommand));
                // Runs after the field is assigned, so the owner reads the new value.
                CommandMacroviewModel.UpdateFileName_OnDataChange();
            }
        }
    }
}

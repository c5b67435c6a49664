/*
 * Holds a string name/value pair for binding; each setter raises PropertyChanged through the
 * Telerik base class's expression overload, which takes the property name from the lambda, on
 * every assignment, even an unchanged one.
 */
using Telerik.Windows.Controls;

namespace DCRegen.Models
{
    public class KeyValue : Telerik.Windows.Controls.ViewModelBase
    {
        private string _name;
        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        private string _value;
        public string Value
        {
            get => _value;

            set
            {
                _value = value;
                OnPropertyChanged(() => Value);
            }
        }
    }
}

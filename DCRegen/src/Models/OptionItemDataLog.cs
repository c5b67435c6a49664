/*
 * A checkable entry for data-log selection, with display Text, a ParamName, an arbitrary Value and
 * IsChecked/IsEnabled flags. Each setter calls the base class's OnPropertyChanged with the
 * property name on every assignment. A new item starts enabled and unchecked.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class OptionItemDataLog : PropertyChangedBase
    {
        private string text;
        private string paramName;
        private bool isChecked;
        /// <summary>
        /// Value is typed object, so readers must cast it to whatever type was stored.
        /// </summary>
        private object value;
        private bool isEnabled;
        public OptionItemDataLog()
        {
            IsEnabled = true;
            IsChecked = false;
        }
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
                base.OnPropertyChanged("Text");
            }
        }
        public string ParamName
        {
            get
            {
                return this.paramName;
            }
            set
            {
                this.paramName = value;
                base.OnPropertyChanged("ParamName");
            }
        }
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                base.OnPropertyChanged("IsChecked");
            }
        }
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
                base.OnPropertyChanged("IsEnabled");
            }
        }
        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
                base.OnPropertyChanged("Value");
            }
        }
    }
}

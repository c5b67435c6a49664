/*
 * Holds an on/off setting whose Name label follows its boolean Value: setting Value to true makes
 * Name "ON" and false makes it "OFF".
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public partial class ONOFSetting : ObservableObject
    {
        public ONOFSetting()
        {
            // Value already defaults to false, so this assignment changes nothing and does not set
            // Name; the next line supplies the "OFF" label.
            Value = false;
            Name = "OFF";
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private bool _value;
        public bool Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // Value is notified before Name is updated, so a Value handler that reads Name
                    // still sees the old label.
                    OnPropertyChanged(nameof(Value));

                    if (_value == true)
                    {
                        Name = "ON";
                    }
                    else
                    {
                        Name = "OFF";
                    }
                }
            }
        }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// Copies the fields directly, so no notifications fire and any Name assigned independently
        /// of Value is kept as it is.
        /// </summary>
        public ONOFSetting Clone()
        {
            return new ONOFSetting
            {
                _value = this.Value,
                IsJustRead = this.IsJustRead,
                _name = this.Name,
            };

        }
    }
}

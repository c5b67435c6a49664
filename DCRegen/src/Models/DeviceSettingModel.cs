/*
 * Holds one named numeric device setting with a unit for data binding, raising change
 * notifications for Value, Unit and IsEnabled; Clone copies name, unit, rounded value and the
 * IsJustRead flag into a new instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace DCRegen.Models
{
    public partial class DeviceSettingModel : ObservableObject
    {
        public DeviceSettingModel()
        {
            IsJustRead = false;
            IsEnabled = true;
        }
        public string Name { get; set; }

        private double _value;
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // Every assignment is rounded to two decimals, for example 3.14159 becomes 3.14,
                // and a notification is raised even when the value is unchanged.
                _value = Math.Round(_value, 2);
                OnPropertyChanged(nameof(Value));
            }

        }

        private string _unit { get; set; }
        public string Unit
        {
            get => _unit;

            set
            {
                _unit = value;
                OnPropertyChanged(nameof(Unit));
            }
        }

        public bool IsJustRead { get; set; }
        public DeviceSettingModel Clone()
        {
            // Writes _value directly, skipping the setter's notification; IsEnabled is not copied,
            // so the clone starts enabled from the constructor.
            return new DeviceSettingModel
            {
                _value = this.Value,
                IsJustRead = this.IsJustRead,
                Name = this.Name,
                Unit = this.Unit,
            };
        }

        private bool _isEnabled { get; set; }
        public bool IsEnabled
        {
            get => _isEnabled;

            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }
}

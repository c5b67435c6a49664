/*
 * Holds one named device setting with unit, range, measurement and magnitude-based rounding, and
 * adds a second way to write Name and Value. BackgroundUpdateName and BackgroundUpdateValue store
 * the new value, set IsBackgroundUpdate to true and only then raise the same PropertyChanged
 * notification as the normal setters. A handler can therefore read the flag to see which path
 * produced the change. Value and Digits move together exactly as through the setter, and Clone
 * copies the flag along with the settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;


namespace DCRegen.Models
{
    public partial class DeviceSettingRangeModelBGUpdate : ObservableObject
    {

        public DeviceSettingRangeModelBGUpdate()
        {
            IsBackgroundUpdate = false;
            minValue = 0;
            IsVisible = true;
            IsEnabled = true;
            // Digits starts at 2 and changes only when a differing Value arrives, so an instance
            // whose Value stays 0 keeps 2 rather than the 5 a small nonzero value would give.
            Digits = (decimal)2;
        }

        private string _name;
        public string Name
        {
            get
            { return _name; }

            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Writes the field without the setter and flags IsBackgroundUpdate before notifying; an
        /// equal name raises nothing and leaves the flag as it was.
        /// </summary>
        public void BackgroundUpdateName(string value)
        {
            if (_name != value)
            {
                _name = value;
                IsBackgroundUpdate = true;
                OnPropertyChanged(nameof(Name));
            }
        }

        private double _value;
        private double _roundedValue;
        public double Value
        {
            get
            {
                return _roundedValue;
            }
            set
            {
                // Unlike BackgroundUpdateValue, this setter leaves IsBackgroundUpdate untouched,
                // so a true left by an earlier background update is still set when this
                // notification fires.
                if (_value != value)
                {
                    _value = value;

                    // Tiers by magnitude: below 1 keeps 5 decimals, below 10 keeps 4, below 100
                    // keeps 3, below 1000 keeps 2, above 1000 keeps 1; for example 42.123456
                    // becomes 42.123 with Digits 3. Exactly 1000 falls to the else branch, stored
                    // unrounded with Digits unchanged.
                    if (Math.Abs(value) < 1)
                    {
                        _roundedValue = Math.Round(value, 5);
                        Digits = (decimal)5;
                    }
                    else if (Math.Abs(value) >= 1 && Math.Abs(value) < 10)
                    {
                        _roundedValue = Math.Round(value, 4);
                        Digits = (decimal)4;
                    }
                    else if (Math.Abs(value) >= 10 && Math.Abs(value) < 100)
                    {
                        _roundedValue = Math.Round(value, 3);
                        Digits = (decimal)3;
                    }
                    else if (Math.Abs(value) >= 100 && Math.Abs(value) < 1000)
                    {
                        _roundedValue = Math.Round(value, 2);
                        Digits = (decimal)2;
                    }
                    else if (Math.Abs(value) > 1000)
                    {
                        _roundedValue = Math.Round(value, 1);
                        Digits = (decimal)1;
                    }
                    else
                    {
                        _roundedValue = value;
                    }

                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Repeats the Value setter's rounding tiers, so a change to one tier table has to be made
        /// in both places; the only difference is the IsBackgroundUpdate flag set before notifying.
        /// </summary>
        public void BackgroundUpdateValue(double value)
        {
            if (_value != value)
            {
                _value = value;

                if (Math.Abs(value) < 1)
                {
                    _roundedValue = Math.Round(value, 5);
                    Digits = (decimal)5;
                }
                else if (Math.Abs(value) >= 1 && Math.Abs(value) < 10)
                {
                    _roundedValue = Math.Round(value, 4);
                    Digits = (decimal)4;
                }
                else if (Math.Abs(value) >= 10 && Math.Abs(value) < 100)
                {
                    _roundedValue = Math.Round(value, 3);
                    Digits = (decimal)3;
                }
                else if (Math.Abs(value) >= 100 && Math.Abs(value) < 1000)
                {
                    _roundedValue = Math.Round(value, 2);
                    Digits = (decimal)2;
                }
                else if (Math.Abs(value) > 1000)
                {
                    _roundedValue = Math.Round(value, 1);
                    Digits = (decimal)1;
                }
                else
                {
                    _roundedValue = value;
                }

                // Set before OnPropertyChanged so handlers already see true when they run; nothing
                // here resets it to false.
                IsBackgroundUpdate = true;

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

        private double minValue;
        public double MinValue
        {
            get => minValue;

            set
            {
                minValue = value;
                OnPropertyChanged(nameof(MinValue));
            }
        }

        private double maxValue;
        public double MaxValue
        {
            get => maxValue;

            set
            {
                maxValue = value;
                OnPropertyChanged(nameof(MaxValue));
            }
        }

        private double measurement;

        private double _roundedMeasurement;
        public double Measurement
        {
            get
            {
                return _roundedMeasurement;
            }
            set
            {
                if (value != measurement)
                {
                    measurement = value;

                    // Same tiers as Value except that anything below 10 keeps 4 decimals, and
                    // Digits is not touched; exactly 1000 is stored unrounded.
                    if (Math.Abs(value) < 10)
                    {
                        _roundedMeasurement = Math.Round(value, 4);
                    }
                    else if (Math.Abs(value) >= 10 && Math.Abs(value) < 100)
                    {
                        _roundedMeasurement = Math.Round(value, 3);
                    }
                    else if (Math.Abs(value) >= 100 && Math.Abs(value) < 1000)
                    {
                        _roundedMeasurement = Math.Round(value, 2);
                    }
                    else if (Math.Abs(value) > 1000)
                    {
                        _roundedMeasurement = Math.Round(value, 1);
                    }
                    else
                    {
                        _roundedMeasurement = value;
                    }

                    OnPropertyChanged(nameof(Measurement));
                }
            }
        }

        private decimal digits;
        public decimal Digits
        {
            get => digits;

            set
            {
                if (value != digits)
                {
                    digits = value;
                    OnPropertyChanged(nameof(Digits));
                }
            }
        }

        /// <summary>
        /// Set true by both background update methods and never cleared inside this class, so it
        /// stays true until something outside assigns false.
        /// </summary>
        public bool IsBackgroundUpdate { get; set; }

        /// <summary>
        /// Value goes through the setter, so the clone's Digits is recomputed and
        /// IsBackgroundUpdate is not raised by that step; the later initializer copies the flag
        /// explicitly. Measurement comes from the raw field, and IsVisible and IsEnabled start true
        /// from the constructor.
        /// </summary>
        public DeviceSettingRangeModelBGUpdate Clone()
        {
            return new DeviceSettingRangeModelBGUpdate
            {
                Value = this.Value,
                minValue = this.MinValue,
                maxValue = this.MaxValue,
                Measurement = this.measurement,
                IsBackgroundUpdate = this.IsBackgroundUpdate,
                Name = this.Name,
                Unit = this.Unit,
            };
        }

        private bool _isVisible { get; set; }

        public bool IsVisible
        {
            get => _isVisible;

            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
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

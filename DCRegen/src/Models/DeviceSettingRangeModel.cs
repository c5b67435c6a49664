/*
 * Holds one named device setting with a unit, a min/max range and a live measurement, exposing
 * Value and Measurement rounded to fewer decimals the larger their magnitude. Setting Value also
 * sets Digits to the number of decimals kept, so the two stay in step. Setters for Name, Unit,
 * MinValue, MaxValue and IsEnabled notify on every assignment, while Value, Measurement, Digits
 * and IsVisible notify only on change. Clone builds a fresh instance through the same rounding
 * path.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;


namespace DCRegen.Models
{
    public partial class DeviceSettingRangeModel : ObservableObject
    {

        public DeviceSettingRangeModel()
        {
            IsJustRead = false;
            minValue = 0;
            IsVisible = true;
            IsEnabled = true;
            // Digits starts at 2 and is only changed by a Value assignment that differs from the
            // stored raw value, so an instance whose Value stays 0 keeps 2.
            Digits = (decimal)2;
            Name = "";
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
        /// _value keeps the raw input for change detection, while _roundedValue is what the getter
        /// returns.
        /// </summary>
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
                // Comparison is against the raw value, so assigning the same raw number again
                // raises nothing; only that repeated-value path reaches the IsJustRead reset
                // below, because a changed value returns first.
                if (_value != value)
                {
                    _value = value;

                    // Tiers by magnitude: below 1 keeps 5 decimals, below 10 keeps 4, below 100
                    // keeps 3, below 1000 keeps 2, above 1000 keeps 1. For example 0.1234567
                    // becomes 0.12346 with Digits 5, and 1234.56 becomes 1234.6 with Digits 1. A
                    // magnitude of exactly 1000 reaches the else branch and is stored unrounded
                    // with Digits left as it was.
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
                    return;
                }

                IsJustRead = false;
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
            get { return digits; }

            set
            {
                if (value != digits)
                {
                    digits = value;
                    OnPropertyChanged(nameof(Digits));
                }
            }
        }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// Value goes through the setter, so the clone's Digits is recomputed from the already
        /// rounded value; if that value is 0 the setter sees no change and Digits stays 2.
        /// Measurement is copied from the raw field. IsVisible and IsEnabled are not copied and
        /// start true from the constructor.
        /// </summary>
        public DeviceSettingRangeModel Clone()
        {
            return new DeviceSettingRangeModel
            {
                Value = this.Value,
                minValue = this.MinValue,
                maxValue = this.MaxValue,
                Measurement = this.measurement,
                IsJustRead = this.IsJustRead,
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

/*
 * Holds an hours, minutes and seconds setting for binding, with an IsJustRead flag and an
 * IsEnabled switch that starts true; no range limits are applied to any of the three fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public partial class TimeSettingsModel : ObservableObject
    {
        public TimeSettingsModel()
        {
            IsJustRead = false;
            IsEnabled = true;
        }

        private int _hours;
        public int Hours
        {
            get => _hours;

            set
            {
                if (value != _hours)
                {
                     _hours = value;
                }

                // Hours raises PropertyChanged on every assignment, even an unchanged one, whereas
                // Minutes and Seconds raise only on change.
                OnPropertyChanged(nameof(Hours));  
                _hours = value;
            }
        }
        /// <summary>
        /// A private auto-property rather than a field, read and written the same way as the plain
        /// fields around it.
        /// </summary>
        private int _minutes { get; set; }
        public int Minutes
        {
            get => _minutes;

            set
            {
                if (value != _minutes)
                {
                    _minutes = value;
                    OnPropertyChanged(nameof(Minutes));
                }
                _minutes = value;
            }
        }

        private int _seconds = default;
        public int Seconds
        {
            get => _seconds;

            set
            {
                if (value != _seconds)
                {
                    _seconds = value;
                    OnPropertyChanged(nameof(Seconds));
                }

                _seconds = value;
            }
        }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// Writes the backing fields directly, so no notifications fire; IsEnabled is not copied
        /// and the clone starts enabled from the constructor.
        /// </summary>
        public TimeSettingsModel Clone()
        {
            return new TimeSettingsModel
            {
                _hours = this.Hours,
                _minutes = this.Minutes,
                _seconds = this.Seconds,
                IsJustRead = this.IsJustRead,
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

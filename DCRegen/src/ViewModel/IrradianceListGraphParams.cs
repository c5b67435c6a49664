/*
 * One observable point of an irradiance list graph, holding temperature, irradiance and time as
 * doubles.
 */
using Telerik.Windows.Core;

namespace DCRegen.ViewModel
{
    public class IrradianceListGraphParams : PropertyChangedBase
    {
        private double _temperature;
        private double _irradiance;
        private double _time;

        public double Temperature
        {
            get => _temperature;
            set
            {
                _temperature = value;
                // All three setters store the value and raise a change notice, even when the value
                // is unchanged.
                OnPropertyChanged((nameof(Temperature)));
            }
        }

        public double Irradiance
        {
            get => _irradiance;
            set
            {
                _irradiance = value;
                OnPropertyChanged((nameof(Irradiance)));
            }
        }

        public double Time
        {
            get => _time;
            set
            {
                _time = value;
                OnPropertyChanged((nameof(Time)));
            }
        }
    }
}

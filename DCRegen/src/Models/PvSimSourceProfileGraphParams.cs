/*
 * One time, temperature and irradiance sample for a source profile graph, each setter storing its
 * field and then notifying bound views.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimSourceProfileGraphParams : PropertyChangedBase
    {
        /// <summary>
        /// Same three values as PvSimIrradianceGraphParams, declared with Time first instead of
        /// last.
        /// </summary>
        private double _time;
        public double Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged(nameof(Time)); }
        }
        private double _temperature;
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; OnPropertyChanged(nameof(Temperature)); }
        }
        private double _irradiance;
        public double Irradiance
        {
            get { return _irradiance; }
            set { _irradiance = value; OnPropertyChanged(nameof(Irradiance)); }
        }
    }
}

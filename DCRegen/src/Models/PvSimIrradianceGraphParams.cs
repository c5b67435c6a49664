/*
 * One sample for an irradiance graph, pairing temperature and irradiance with a time value; each
 * setter raises PropertyChanged after storing.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimIrradianceGraphParams : PropertyChangedBase
    {
       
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
        /// <summary>
        /// Time is a plain double like the other two, so no unit or format is attached to it here.
        /// </summary>
        private double _time;
        public double Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged(nameof(Time)); }
        }

    }
}

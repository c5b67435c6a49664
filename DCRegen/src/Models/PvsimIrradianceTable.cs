/*
 * One table row holding irradiance and temperature as text plus an integer string count, each
 * notifying bindings when set.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvsimIrradianceTable : PropertyChangedBase
    {
        /// <summary>
        /// Irradiance and Temperature stay strings, so no number parsing or range check occurs
        /// here; any text is stored as is.
        /// </summary>
        private string _irradiance;
        public string Irradiance
        {
            get { return _irradiance; }
            set { _irradiance = value; OnPropertyChanged(nameof(Irradiance)); }
        }

        private string _temperature;
        public string Temperature
        {
            get { return _temperature; }
            set { _temperature = value; OnPropertyChanged(nameof(Temperature)); }
        }

        private int _stringcount;
        public int Stringcount
        {
            get { return _stringcount; }
            set { _stringcount = value; OnPropertyChanged(nameof(Stringcount)); }
        }
    }
}

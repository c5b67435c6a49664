/*
 * One voltage, current and power point for a user-defined curve graph, with every setter raising
 * PropertyChanged after storing.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimUserdefinedGraphParams : PropertyChangedBase
    {
        private double _voltage;
        public double Voltage
        {
            get { return _voltage; }
            set { _voltage = value; OnPropertyChanged(nameof(Voltage)); }
        }
        private double _current;
        public double Current
        {
            get { return _current; }
            set { _current = value; OnPropertyChanged(nameof(Current)); }
        }
        /// <summary>
        /// Power is kept as given; for 12 V at 5 A the caller supplies 60 itself.
        /// </summary>
        private double _power;
        public double Power
        {
            get { return _power; }
            set { _power = value; OnPropertyChanged(nameof(Power)); }
        }
       
    }
}

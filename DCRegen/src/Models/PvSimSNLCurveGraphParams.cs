/*
 * One voltage, current and power point for the SNL curve graph, each setter storing its value and
 * notifying bindings.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimSNLCurveGraphParams : PropertyChangedBase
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
        /// Power is stored independently; nothing here recomputes it when Voltage or Current
        /// change.
        /// </summary>
        private double _power;
        public double Power
        {
            get { return _power; }
            set { _power = value; OnPropertyChanged(nameof(Power)); }
        }

    }
}

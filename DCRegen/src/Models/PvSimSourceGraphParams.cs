/*
 * Gathers in one object the values spread over the separate graph point classes: a basic voltage,
 * current and power triple, time, temperature and irradiance, an EN curve triple and an array
 * triple. Every setter stores its field and then raises PropertyChanged with nameof, so renaming a
 * property keeps the notified name right. No value is derived from another, and each of the three
 * power fields is set on its own. Setters skip any equality check, so an unchanged assignment
 * still notifies.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimSourceGraphParams : PropertyChangedBase
    {
        /// <summary>
        /// The unprefixed Voltage, Current and Power are distinct from the ENCurve and Array
        /// triples below; writing one group leaves the others untouched.
        /// </summary>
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
        private double _power;
        public double Power
        {
            get { return _power; }
            set { _power = value; OnPropertyChanged(nameof(Power)); }
        }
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

        /// <summary>
        /// The ENCurve fields match PvSimENCurveGraphParams name for name, so values can be copied
        /// across member by member.
        /// </summary>
        private double _eNCurveVoltage;
        public double ENCurveVoltage
        {
            get { return _eNCurveVoltage; }
            set { _eNCurveVoltage = value; OnPropertyChanged(nameof(ENCurveVoltage)); }
        }

        private double _eNCurveCurrent;
        public double ENCurveCurrent
        {
            get { return _eNCurveCurrent; }
            set { _eNCurveCurrent = value; OnPropertyChanged(nameof(ENCurveCurrent)); }
        }

        private double _eNCurvePower;
        public double ENCurvePower
        {
            get { return _eNCurvePower; }
            set { _eNCurvePower = value; OnPropertyChanged(nameof(ENCurvePower)); }
        }

        private double _arrayVoltage;
        public double ArrayVoltage
        {
            get { return _arrayVoltage; }
            set { _arrayVoltage = value; OnPropertyChanged(nameof(ArrayVoltage)); }
        }

        private double _arrayCurrent;
        public double ArrayCurrent
        {
            get { return _arrayCurrent; }
            set { _arrayCurrent = value; OnPropertyChanged(nameof(ArrayCurrent)); }
        }

        private double _arrayPower;
        public double ArrayPower
        {
            get { return _arrayPower; }
            set { _arrayPower = value; OnPropertyChanged(nameof(ArrayPower)); }
        }
    }
}

/*
 * One point for an array graph: voltage, current and power, each raising PropertyChanged after the
 * backing field is stored.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimConfigArrayGraphParams : PropertyChangedBase
    {
        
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

        /// <summary>
        /// ArrayPower is stored as given, not computed from ArrayVoltage and ArrayCurrent, so
        /// callers keep the three consistent themselves.
        /// </summary>
        private double _arrayPower;
        public double ArrayPower
        {
            get { return _arrayPower; }
            set { _arrayPower = value; OnPropertyChanged(nameof(ArrayPower)); }
        }

    }
}

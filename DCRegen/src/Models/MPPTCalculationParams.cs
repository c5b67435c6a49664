/*
 * Bindable MPPT calculation values: two text fields and a voltage and power pair, each setter
 * storing the value and then raising PropertyChanged with its own name.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class MPPTCalculationParams : PropertyChangedBase
    {
        private string _tableVoltPow;
        public string TableVoltPow
        {
            get { return _tableVoltPow; }
            set { _tableVoltPow = value; OnPropertyChanged(nameof(TableVoltPow)); }
        }

        private double _voltage;
        /// <summary>
        /// Setters compare nothing, so writing an unchanged value still fires a notification and
        /// refreshes any bound view.
        /// </summary>
        public double Voltage
        {
            get { return _voltage; }
            set { _voltage = value; OnPropertyChanged(nameof(Voltage)); }
        }

        private double _power;
        public double Power
        {
            get { return _power; }
            set { _power = value; OnPropertyChanged(nameof(Power)); }
        }

        private string _mPPT;
        public string MPPT
        {
            get { return _mPPT; }
            set { _mPPT = value; OnPropertyChanged(nameof(MPPT)); }
        }

    }
}

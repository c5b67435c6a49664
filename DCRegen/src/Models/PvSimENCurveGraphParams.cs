/*
 * One voltage, current and power point for the EN curve graph, held in fields whose setters notify
 * bindings by property name.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvSimENCurveGraphParams : PropertyChangedBase
    {
      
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

        /// <summary>
        /// ENCurvePower is independent of the other two properties; if voltage is 30 and current 8,
        /// the power of 240 must be set separately.
        /// </summary>
        private double _eNCurvePower;
        public double ENCurvePower
        {
            get { return _eNCurvePower; }
            set { _eNCurvePower = value; OnPropertyChanged(nameof(ENCurvePower)); }
        }

    }
}

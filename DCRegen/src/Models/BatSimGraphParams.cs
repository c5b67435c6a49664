using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// One point of a battery simulator curve or table row: state of charge in percent, the open
    /// circuit voltage and series resistance at that charge, and the 1-based row Index.
    /// </summary>
    public class BatSimGraphParams : PropertyChangedBase
    {
        private double _soc;
        public double SOC { get { return _soc; } set { _soc = value; OnPropertyChanged(nameof(SOC)); } }

        private double _ocv;
        public double OCV { get { return _ocv; } set { _ocv = value; OnPropertyChanged(nameof(OCV)); } }

        private double _seriesResistance;
        public double SeriesResistance { get { return _seriesResistance; } set { _seriesResistance = value; OnPropertyChanged(nameof(SeriesResistance)); } }

        private int _index;
        public int Index { get { return _index; } set { _index = value; OnPropertyChanged(nameof(Index)); } }
    }
}

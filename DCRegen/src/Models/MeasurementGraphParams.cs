using System;
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// One point of a live measurement plot: the sample time and the value read for the plotted
    /// parameter.
    /// </summary>
    public class MeasurementGraphParams : PropertyChangedBase
    {
        private DateTime _time;
        public DateTime Time { get { return _time; } set { _time = value; OnPropertyChanged(nameof(Time)); } }

        private double _yAxis;
        public double YAxis { get { return _yAxis; } set { _yAxis = value; OnPropertyChanged(nameof(YAxis)); } }
    }
}

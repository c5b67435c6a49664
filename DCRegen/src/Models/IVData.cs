/*
 * Holds one voltage and current pair and raises a change notification on every set, so bindings
 * see each change.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// One point of a PV current-voltage curve.
    /// </summary>
    public class IVData : PropertyChangedBase
    {
        private double _voltage;
        /// <summary>
        /// Notifies even when the new value equals the old one, because the setter makes no
        /// equality check.
        /// </summary>
        public double Voltage { get { return _voltage; } set { _voltage = value; OnPropertyChanged(nameof(Voltage)); } }

        private double _current;
        public double Current { get { return _current; } set { _current = value; OnPropertyChanged(nameof(Current)); } }
    }
}

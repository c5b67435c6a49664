/*
 * Bindable settings for an array: a selected curve name, string and module values, a forward
 * resistance and a bypass diode flag. Each setter stores the value and raises PropertyChanged,
 * even when the value is unchanged.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvsimArrayParameters : PropertyChangedBase
    {

        private string _selectedcurve;

        public string SelectedCurve
        {
            get { return _selectedcurve; }
            set { _selectedcurve = value; OnPropertyChanged(nameof(SelectedCurve)); }
        }

        /// <summary>
        /// StringValue and Module are doubles, so fractional values are accepted; nothing here
        /// checks range or sign.
        /// </summary>
        private double _stringValue;
        public double StringValue
        {
            get { return _stringValue; }
            set { _stringValue = value; OnPropertyChanged(nameof(StringValue)); }
        }

        private double _module;
        public double Module
        {
            get { return _module; }
            set { _module = value; OnPropertyChanged(nameof(Module)); }
        }
        private double _forwardRes;
        public double ForwardRes
        {
            get { return _forwardRes; }
            set { _forwardRes = value; OnPropertyChanged(nameof(ForwardRes)); }
        }
        private bool _bypassDiode;
        public bool BypassDiode
        {
            get { return _bypassDiode; }
            set { _bypassDiode = value; OnPropertyChanged(nameof(BypassDiode)); }
        }
    }
}

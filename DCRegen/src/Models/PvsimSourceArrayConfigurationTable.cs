/*
 * One configuration row joining the array settings of PvsimArrayParameters with numeric irradiance
 * and temperature. Every property setter writes its backing field and then raises PropertyChanged
 * by name, with no equality check or validation.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class PvsimSourceArrayConfigurationTable : PropertyChangedBase
    {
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

        /// <summary>
        /// Irradiance and Temperature are doubles here, unlike the string columns in
        /// PvsimIrradianceTable, so text from there needs parsing before it is copied in.
        /// </summary>
        private double _irradiance;
        public double Irradiance
        {
            get { return _irradiance; }
            set { _irradiance = value; OnPropertyChanged(nameof(Irradiance)); }
        }
        private double _temperature;
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; OnPropertyChanged(nameof(Temperature)); }
        }
        /// <summary>
        /// SelectedCurve is the only string member, stored and notified without checking it against
        /// any list of curves.
        /// </summary>
        private string _selectedcurve;

        public string SelectedCurve
        {
            get { return _selectedcurve; }
            set { _selectedcurve = value; OnPropertyChanged(nameof(SelectedCurve)); }
        }
    }
}

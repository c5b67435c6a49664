using System.Collections.ObjectModel;
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// A row of the PV array configuration grid: one module of one string, the curve it uses and
    /// the conditions it runs at. AvailableCurveList is the list the row's curve is picked from.
    /// </summary>
    public class PvsimArrayConfigurationTable : PropertyChangedBase
    {
        private double _stringValue;
        public double StringValue { get { return _stringValue; } set { _stringValue = value; OnPropertyChanged(nameof(StringValue)); } }

        private double _module;
        public double Module { get { return _module; } set { _module = value; OnPropertyChanged(nameof(Module)); } }

        private ObservableCollection<string> _availableCurveList;
        public ObservableCollection<string> AvailableCurveList { get { return _availableCurveList; } set { _availableCurveList = value; OnPropertyChanged(nameof(AvailableCurveList)); } }

        private string _selectedCurve;
        public string SelectedCurve { get { return _selectedCurve; } set { _selectedCurve = value; OnPropertyChanged(nameof(SelectedCurve)); } }

        private double _forwardRes;
        public double ForwardRes { get { return _forwardRes; } set { _forwardRes = value; OnPropertyChanged(nameof(ForwardRes)); } }

        private bool _bypassDiode;
        public bool BypassDiode { get { return _bypassDiode; } set { _bypassDiode = value; OnPropertyChanged(nameof(BypassDiode)); } }

        private double _irradiance;
        public double Irradiance { get { return _irradiance; } set { _irradiance = value; OnPropertyChanged(nameof(Irradiance)); } }

        private double _temperature;
        public double Temperature { get { return _temperature; } set { _temperature = value; OnPropertyChanged(nameof(Temperature)); } }
    }
}

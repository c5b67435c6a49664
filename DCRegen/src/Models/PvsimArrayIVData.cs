using DCRegen.Controls;
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// The corrected IV points of one module of a PV array, found by StringValue and Module.
    /// </summary>
    public class PvsimArrayIVData : PropertyChangedBase
    {
        private string _selectedCurve;
        public string SelectedCurve { get { return _selectedCurve; } set { _selectedCurve = value; OnPropertyChanged(nameof(SelectedCurve)); } }

        private double _module;
        public double Module { get { return _module; } set { _module = value; OnPropertyChanged(nameof(Module)); } }

        private double _stringValue;
        public double StringValue { get { return _stringValue; } set { _stringValue = value; OnPropertyChanged(nameof(StringValue)); } }

        private ObservableCollectionEx<IVData> _iVParams;
        public ObservableCollectionEx<IVData> IVParams { get { return _iVParams; } set { _iVParams = value; OnPropertyChanged(nameof(IVParams)); } }
    }
}

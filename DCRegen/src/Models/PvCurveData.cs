using System.Collections.ObjectModel;
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// A PV curve as parallel lists: Idata[i] is the current at voltage Vdata[i]. IdataTrans and
    /// VdataTrans hold the same curve after it has been transformed for an array string. Every
    /// list starts null until the caller assigns one.
    /// </summary>
    public class PvCurveData : PropertyChangedBase
    {
        private ObservableCollection<double> _idata;
        public ObservableCollection<double> Idata { get { return _idata; } set { _idata = value; OnPropertyChanged(nameof(Idata)); } }

        private ObservableCollection<double> _vdata;
        public ObservableCollection<double> Vdata { get { return _vdata; } set { _vdata = value; OnPropertyChanged(nameof(Vdata)); } }

        private ObservableCollection<double> _idataTrans;
        public ObservableCollection<double> IdataTrans { get { return _idataTrans; } set { _idataTrans = value; OnPropertyChanged(nameof(IdataTrans)); } }

        private ObservableCollection<double> _vdataTrans;
        public ObservableCollection<double> VdataTrans { get { return _vdataTrans; } set { _vdataTrans = value; OnPropertyChanged(nameof(VdataTrans)); } }
    }
}

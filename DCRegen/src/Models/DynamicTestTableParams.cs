using System.Collections.ObjectModel;
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// One run of the dynamic MPPT test: its number, start time, the mean MPPT efficiency of the
    /// run and the points recorded during it.
    /// </summary>
    public class DynamicTestTableParams : PropertyChangedBase
    {
        public DynamicTestTableParams()
        {
            Points = new ObservableCollection<MPPTCalculationParams>();
        }

        private int _testNo;
        public int TestNo
        {
            get { return _testNo; }
            set { _testNo = value; OnPropertyChanged(nameof(TestNo)); }
        }

        private string _startTime;
        public string StartTime
        {
            get { return _startTime; }
            set { _startTime = value; OnPropertyChanged(nameof(StartTime)); }
        }

        private double _efficiency;
        public double Efficiency
        {
            get { return _efficiency; }
            set { _efficiency = value; OnPropertyChanged(nameof(Efficiency)); }
        }

        public ObservableCollection<MPPTCalculationParams> Points { get; set; }
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace DCRegen.Models
{
    /// <summary>
    /// State of the EN50530 MPPT test of one device: whether a test is running, and one row per
    /// dynamic test run.
    /// </summary>
    public class MPPTTestDeviceModel : ObservableObject
    {
        public MPPTTestDeviceModel()
        {
            DynamicTableParameters = new ObservableCollection<DynamicTestTableParams>();
        }

        private bool testRunning;
        /// <summary>
        /// True while a static or dynamic test records; the device view keeps its tab while set.
        /// </summary>
        public bool TestRunning
        {
            get => testRunning;
            set
            {
                testRunning = value;
                OnPropertyChanged(nameof(TestRunning));
            }
        }

        public ObservableCollection<DynamicTestTableParams> DynamicTableParameters { get; set; }
    }
}

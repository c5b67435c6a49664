using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    /// <summary>
    /// The device's measurable parameters: TableParams are the rows offered to the measurement
    /// table and the data log, GraphParams the numeric values offered to the measurement graphs.
    /// Both are filled from the device description's simulation parameters.
    /// </summary>
    public class MeasurementsDeviceModel : ObservableObject
    {
        public MeasurementsDeviceModel()
        {
            TableParams = new ObservableCollection<TableParameters>();
            GraphParams = new ObservableCollection<SCPIParams>();
        }

        public ObservableCollection<TableParameters> TableParams { get; set; }
        public ObservableCollection<SCPIParams> GraphParams { get; set; }
    }
}

using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// A point of the battery simulator measurement chart. The program only keeps the collection
    /// (BatterySimulationDeviceModel.BatSimMeasurementGraphParamsCollection) and reads no member
    /// yet, so the point has none.
    /// </summary>
    public class BatSimMeasurementGraphParams : PropertyChangedBase
    {
    }
}

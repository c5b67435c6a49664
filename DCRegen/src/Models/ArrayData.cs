/*
 * Plain data for one array: a curve, string and module numbers, a diode flag and a forward
 * resistance, with no change notification.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class ArrayData : PropertyChangedBase
    {
        public PvCurveData IVCurve { get; set; }
        public double StringNumber { get; set; }
        public double ModuleNumber { get; set; }
        public bool Diode { get; set; }
        public double ForwardRes { get; set; }
    }
}

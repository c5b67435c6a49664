/*
 * Bindable record of a device number, command name and units for a line series; each setter stores
 * its value and raises change notification under its own property name, even when unchanged.
 */
using Telerik.Windows.Core;

namespace DCRegen.ViewModel
{
    public class LineSeriesAxisParams : PropertyChangedBase
    {
        private int deviceNo;
        public int DeviceNo
        {
            get { return deviceNo; }
            set { deviceNo = value; OnPropertyChanged(nameof(DeviceNo)); }
        }

        private string commandName;
        public string CommandName
        {
            get { return commandName; }
            set { commandName = value; OnPropertyChanged(nameof(CommandName)); }
        }
        private string units;
        public string Units
        {
            get { return units; }
            set { units = value; OnPropertyChanged(nameof(Units)); }
        }
    }
}

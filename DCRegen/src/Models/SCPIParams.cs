using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// A numeric device parameter that can be plotted. CommandName and DeviceNo together identify
    /// it; Text holds its SCPI query, OpeartingMode the modes it applies to and Units its unit
    /// text from the device description.
    /// </summary>
    public class SCPIParams : PropertyChangedBase
    {
        private string _text;
        public string Text { get { return _text; } set { _text = value; OnPropertyChanged(nameof(Text)); } }

        private bool _isChecked;
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; OnPropertyChanged(nameof(IsChecked)); } }

        private string _commandName;
        public string CommandName { get { return _commandName; } set { _commandName = value; OnPropertyChanged(nameof(CommandName)); } }

        private int _deviceNo;
        public int DeviceNo { get { return _deviceNo; } set { _deviceNo = value; OnPropertyChanged(nameof(DeviceNo)); } }

        private string _opeartingMode;
        public string OpeartingMode { get { return _opeartingMode; } set { _opeartingMode = value; OnPropertyChanged(nameof(OpeartingMode)); } }

        private string _units;
        public string Units { get { return _units; } set { _units = value; OnPropertyChanged(nameof(Units)); } }
    }
}

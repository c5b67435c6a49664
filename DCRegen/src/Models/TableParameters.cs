/*
 * Stores one measurement-table row as bindable properties; each setter keeps the value and raises
 * PropertyChanged under the property's own name, so a bound grid refreshes only the cell that
 * changed.
 */
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// A row of the measurement table: one device parameter and its readings. Value is the latest
    /// reading with its unit, Value1 to Value9 the nine before it, newest first.
    /// </summary>
    public class TableParameters : PropertyChangedBase
    {
        private string _scpiCommand;
        public string ScpiCommand { get { return _scpiCommand; } set { _scpiCommand = value; OnPropertyChanged(nameof(ScpiCommand)); } }

        private bool _isChecked;
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; OnPropertyChanged(nameof(IsChecked)); } }

        private string _commandName;
        public string CommandName { get { return _commandName; } set { _commandName = value; OnPropertyChanged(nameof(CommandName)); } }

        private int _deviceNo;
        public int DeviceNo { get { return _deviceNo; } set { _deviceNo = value; OnPropertyChanged(nameof(DeviceNo)); } }

        private string _opeartingMode;
        /// <summary>
        /// The name is kept as spelled, and nameof raises it unchanged, so every binding path has
        /// to use OpeartingMode exactly.
        /// </summary>
        public string OpeartingMode { get { return _opeartingMode; } set { _opeartingMode = value; OnPropertyChanged(nameof(OpeartingMode)); } }

        /// <summary>
        /// The unit text as "name-unit", for example "V-V"; the part after the dash is shown.
        /// </summary>
        private string _units;
        public string Units { get { return _units; } set { _units = value; OnPropertyChanged(nameof(Units)); } }

        /// <summary>
        /// The readings are plain strings and nothing here shifts them: moving Value into Value1,
        /// Value1 into Value2 and so on falls to the caller, and each assignment in that move
        /// raises its own notification, ten per full shift.
        /// </summary>
        private string _value, _value1, _value2, _value3, _value4, _value5, _value6, _value7, _value8, _value9;
        /// <summary>
        /// Value holds whatever text the caller formed, unit included; this class never parses or
        /// checks it.
        /// </summary>
        public string Value { get { return _value; } set { _value = value; OnPropertyChanged(nameof(Value)); } }
        public string Value1 { get { return _value1; } set { _value1 = value; OnPropertyChanged(nameof(Value1)); } }
        public string Value2 { get { return _value2; } set { _value2 = value; OnPropertyChanged(nameof(Value2)); } }
        public string Value3 { get { return _value3; } set { _value3 = value; OnPropertyChanged(nameof(Value3)); } }
        public string Value4 { get { return _value4; } set { _value4 = value; OnPropertyChanged(nameof(Value4)); } }
        public string Value5 { get { return _value5; } set { _value5 = value; OnPropertyChanged(nameof(Value5)); } }
        public string Value6 { get { return _value6; } set { _value6 = value; OnPropertyChanged(nameof(Value6)); } }
        public string Value7 { get { return _value7; } set { _value7 = value; OnPropertyChanged(nameof(Value7)); } }
        public string Value8 { get { return _value8; } set { _value8 = value; OnPropertyChanged(nameof(Value8)); } }
        /// <summary>
        /// Value9 is the oldest slot, so a row keeps at most ten readings: Value plus Value1 to
        /// Value9.
        /// </summary>
        public string Value9 { get { return _value9; } set { _value9 = value; OnPropertyChanged(nameof(Value9)); } }
    }
}

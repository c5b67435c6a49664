/*
 * Holds one bindable entry for a plot axis: a colour, plot, axis and device numbers, display text,
 * checked and enabled flags, an untyped value and a command name. Every setter stores its value
 * and then raises change notification under its own property name, even when the new value equals
 * the old one.
 */
using System.Windows.Media;
using Telerik.Windows.Core;

namespace DCRegen.ViewModel
{
    public class AxisParams : PropertyChangedBase
    {
        private Color colorPicker;
        public Color ColorPicker
        {
            get { return colorPicker; }
            set { colorPicker = value; OnPropertyChanged(nameof(ColorPicker)); }
        }
        private int plotNo;
        public int PlotNo
        {
            get { return plotNo; }
            set { plotNo = value; OnPropertyChanged(nameof(PlotNo)); }
        }
        private string axisNo;
        public string AxisNo
        {
            get { return axisNo; }
            set { axisNo = value; OnPropertyChanged(nameof(AxisNo)); }
        }
        private int deviceNo;
        public int DeviceNo
        {
            get { return deviceNo; }
            set { deviceNo = value; OnPropertyChanged(nameof(DeviceNo)); }
        }
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; OnPropertyChanged(nameof(Text)); }
        }
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }
        /// <summary>
        /// Typed as object, so any kind of value can be bound here. The getter uses this.value
        /// because the setter's implicit value parameter has the same name as the field.
        /// </summary>
        private object value;
        public object Value
        {
            get { return this.value; }
            set { this.value = value; OnPropertyChanged(nameof(Value)); }
        }

        private string commandName;
        public string CommandName
        {
            get { return commandName; }
            set { commandName = value; OnPropertyChanged(nameof(CommandName)); }
        }

        /// <summary>
        /// New instances start enabled and unchecked; the remaining fields keep their defaults, so
        /// Text, AxisNo, CommandName and Value are null.
        /// </summary>
        public AxisParams()
        {
            this.IsEnabled = true;
            this.IsChecked = false;
        }

    }
}

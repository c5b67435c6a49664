using Telerik.Windows.Core;

namespace DCRegen.Controls
{
    /// <summary>
    /// One choice of a list of radio or check options: the text shown and whether it is chosen.
    /// </summary>
    public class OptionItem : PropertyChangedBase
    {
        private string text;
        private bool isChecked;

        public string Text
        {
            get { return this.text; }
            set { this.text = value; base.OnPropertyChanged("Text"); }
        }

        public bool IsChecked
        {
            get { return this.isChecked; }
            set { this.isChecked = value; base.OnPropertyChanged("IsChecked"); }
        }
    }

    /// <summary>
    /// A choice that carries a number entered in a numeric up-down within its own range.
    /// </summary>
    public class RadNumericUpDownOptionItem : OptionItem
    {
        private double value;
        private double minValue;
        private double maxValue;

        public double Value
        {
            get { return this.value; }
            set { this.value = value; base.OnPropertyChanged("Value"); }
        }

        public double MinValue
        {
            get { return this.minValue; }
            set { this.minValue = value; base.OnPropertyChanged("MinValue"); }
        }

        public double MaxValue
        {
            get { return this.maxValue; }
            set { this.maxValue = value; base.OnPropertyChanged("MaxValue"); }
        }
    }
}

using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// A choice among the values of T; Text is the name shown and sent to the device.
    /// </summary>
    public class Options<T> : PropertyChangedBase
    {
        private string _text;
        public string Text { get { return _text; } set { _text = value; OnPropertyChanged(nameof(Text)); } }
    }
}

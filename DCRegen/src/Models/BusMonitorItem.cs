using Telerik.Windows.Core;

namespace DCRegen.Models
{
    /// <summary>
    /// One line of the SCPI bus monitor: a command sent or a response received. BusMonitorItemData
    /// is the full text, BusMonitorItemData_Display the text shown (long responses shortened).
    /// </summary>
    public class BusMonitorItem : PropertyChangedBase
    {
        private string _busMonitorItemData;
        public string BusMonitorItemData { get { return _busMonitorItemData; } set { _busMonitorItemData = value; OnPropertyChanged(nameof(BusMonitorItemData)); } }

        private string _busMonitorItemData_Display;
        public string BusMonitorItemData_Display { get { return _busMonitorItemData_Display; } set { _busMonitorItemData_Display = value; OnPropertyChanged(nameof(BusMonitorItemData_Display)); } }

        private BusMonitorItemType _itemType;
        public BusMonitorItemType ItemType { get { return _itemType; } set { _itemType = value; OnPropertyChanged(nameof(ItemType)); } }

        private bool _hasError;
        public bool HasError { get { return _hasError; } set { _hasError = value; OnPropertyChanged(nameof(HasError)); } }
    }
}

using System.Collections.ObjectModel;
using DCRegen.Models;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// The SCPI bus monitor of one device: the commands and responses in the order they passed.
    /// The owner adds and trims the items, on the UI thread because the list is bound.
    /// </summary>
    public class BusMonitorViewModel : ViewModelBase
    {
        public ObservableCollection<BusMonitorItem> BusMonitorItems { get; } = new ObservableCollection<BusMonitorItem>();
    }
}

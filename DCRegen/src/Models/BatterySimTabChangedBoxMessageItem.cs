/*
 * Carries a single integer DeviceNo; the constructor sets nothing, so it starts at zero.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class BatterySimTabChangedBoxMessageItem : ObservableObject
    {
        public int DeviceNo { get; set; }
        public BatterySimTabChangedBoxMessageItem()
        {
        }
    }
}

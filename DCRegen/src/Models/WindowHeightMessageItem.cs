/*
 * Pairs a double height with an integer DeviceNo, both zero until set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class WindowHeightMessageItem : ObservableObject
    {
        public double height { get; set; }
        public int DeviceNo { get; set; }

        public WindowHeightMessageItem()
        {
        }
    }
}

/*
 * Carries one integer DeviceNo, which stays zero unless set after construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class CloseGraphDeviceMessageItem : ObservableObject
    {
        public int DeviceNo { get; set; }

        public CloseGraphDeviceMessageItem()
        {
        }
    }
}

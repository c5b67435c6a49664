/*
 * Holds a single integer DeviceNo, zero until assigned; setting it raises no notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class UpdateEN50530DatainProfile : ObservableObject
    {
        public int DeviceNo { get; set; }

        public UpdateEN50530DatainProfile()
        {
        }
    }
}

/*
 * Holds no data; an instance conveys only its type.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class DeviceNameMeassgeEvent : ObservableObject
    {
        public DeviceNameMeassgeEvent()
        {
        }
    }
}

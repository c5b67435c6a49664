/*
 * Pairs a DeviceModel from DeviceCommunication.DeviceDescription.Entities with an integer
 * DeviceNumber; both are auto-properties, so setting them raises no change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DeviceCommunication.DeviceDescription.Entities;

namespace DCRegen.Models
{
    public class ApplySelectedModelMessageItem : ObservableObject
    {
        public DeviceCommunication.DeviceDescription.Entities.DeviceModel DeviceModel { get; set; }
        public int DeviceNumber { get; set; }
        public ApplySelectedModelMessageItem()
        {
        }
    }
}

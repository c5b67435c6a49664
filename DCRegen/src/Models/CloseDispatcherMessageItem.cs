/*
 * Holds a Guid and an integer DeviceNo, the same shape as CloseDeviceMessageItem; neither raises
 * change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace DCRegen.Models
{
    public class CloseDispatcherMessageItem : ObservableObject
    {
        public Guid GUID { get; set; }
        public int DeviceNo { get; set; }

        public CloseDispatcherMessageItem()
        {
        }
    }
}

/*
 * Names the product ranges and the callback type for model changes.
 */
using DeviceCommunication.DeviceDescription.Entities;

namespace DeviceCommunication
{

    public enum ProductRangeName
    {
        None = 0,
        RDC,
        MIB
    }

    public delegate void OnDeviceModelChanged(DeviceModel deviceModel);
}

/*
 * Says whether a device link is connected.
 */
namespace DeviceCommunication.Exceptions
{
    public enum DeviceConnectionStatus
    {
        NotConnected,
        Connected
    }

}

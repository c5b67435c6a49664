/*
 * Tells whether a device exchange was a read or a write.
 */
namespace DeviceCommunication.Notification
{
    public enum CommandType
    {
        Read, Write
    }
}

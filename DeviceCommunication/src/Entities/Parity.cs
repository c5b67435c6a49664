/*
 * Lists the parity choices for a serial connection.
 */
namespace DeviceCommunication.Entities
{
    public enum Parity
    {
        Even,
        Odd,
        None
    }
}

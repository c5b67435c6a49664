/*
 * Contract for types that serialize themselves into a byte array.
 */
namespace VXI
{
    public interface VXI_SendData
    {
        byte[] GetBytes();
    }
}

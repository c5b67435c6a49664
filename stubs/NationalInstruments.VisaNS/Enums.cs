// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS), which no registry serves here: only the enums and members that DeviceCommunication uses.
namespace NationalInstruments.VisaNS
{
    /// <summary>
    /// The bus a session runs on. The numbers are the VISA interface type codes.
    /// </summary>
    public enum HardwareInterfaceType
    {
        Gpib = 1,
        Serial = 4,
        Tcpip = 6
    }

    /// <summary>
    /// Selects the input or output buffer for Flush and SetBufferSize.
    /// </summary>
    public enum BufferTypes
    {
        InBuffer = 1,
        OutBuffer = 2
    }

    /// <summary>
    /// Session attributes the callers set. Only the TCP/IP socket options have an effect here.
    /// </summary>
    public enum AttributeType
    {
        SendEndEn,
        SuppressEndEn,
        MaxQueueLength,
        FileAppendEn,
        TcpipNodelay,
        TcpipKeepalive
    }

    /// <summary>
    /// Message protocol of a session. Only the normal protocol exists here.
    /// </summary>
    public enum IOProtocol
    {
        Normal = 1
    }

    /// <summary>
    /// Remote enable line modes for GPIB.
    /// </summary>
    public enum RenMode
    {
        Deassert = 0,
        AssertAddress = 6
    }

    /// <summary>
    /// Serial parity, mapped one to one onto System.IO.Ports.Parity.
    /// </summary>
    public enum Parity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    /// <summary>
    /// Serial stop bits.
    /// </summary>
    public enum StopBitType
    {
        One = 10,
        OneAndOneHalf = 15,
        Two = 20
    }
}

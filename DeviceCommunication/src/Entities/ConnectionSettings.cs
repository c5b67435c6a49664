/*
 * Gives one settings class per transport. Each constructor sets the inherited
 * CommunicationProtocol, so the protocol follows from which class is created rather than from
 * anything the caller sets.
 */
using System.Net;

namespace DeviceCommunication.Entities
{
    public class SerialConnectionSettings : ConnectionSettings
    {
        public SerialConnectionSettings()
        {
            CommunicationProtocol = CommunicationProtocol.Serial;
        }

        public int BaudRate { get; set; }

        public string ComPortNo { get; set; }

        public Parity Parity { get; set; }

        public int StopBit { get; set; }
    }

    /// <summary>
    /// A USB unit shows up as a virtual COM port, so it is a serial connection with its own protocol.
    /// </summary>
    public class UsbConnectionSettings : SerialConnectionSettings
    {
        public UsbConnectionSettings()
        {
            // The base constructor runs first and sets Serial. This line then overwrites it with
            // USB, so a USB unit keeps every serial setting but reports its own protocol.
            CommunicationProtocol = CommunicationProtocol.USB;
        }
    }

    public class IEEE488ConnectionSettings : ConnectionSettings
    {
        public IEEE488ConnectionSettings()
        {
            CommunicationProtocol = CommunicationProtocol.IEEE488;
        }

        public int BoardID { get; set; }

        public string PrimaryAddress { get; set; }

        public string SecondaryAddress { get; set; }
    }

    public class TcpIpConnectionSettings : ConnectionSettings
    {
        public TcpIpConnectionSettings()
        {
            CommunicationProtocol = CommunicationProtocol.TcpIp;
        }

        /// <summary>
        /// Null until assigned, because IPAddress is a reference type.
        /// </summary>
        public IPAddress Address { get; set; }

        public int PortNo { get; set; }

        public bool IsVISA { get; set; }
    }

    public class SimulationConnectionSettings : ConnectionSettings
    {
        public SimulationConnectionSettings()
        {
            // A simulated unit has no transport, so the protocol is None.
            CommunicationProtocol = CommunicationProtocol.None;
        }
    }
}

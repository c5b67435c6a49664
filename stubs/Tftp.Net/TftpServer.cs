// Stand-in for the Tftp.Net library, which no registry serves here: only the types and members that DeviceCommunication uses.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tftp.Net
{
    /// <summary>
    /// A TFTP server (RFC 1350, octet mode; netascii is served as octet). It listens on UDP port 69
    /// of every IPv4 address once started, and raises OnReadRequest or OnWriteRequest for each
    /// request; each transfer then runs on its own UDP port.
    /// </summary>
    public class TftpServer
    {
        public const int DefaultServerPort = 69;

        private readonly object sync = new object();
        private UdpClient socket;

        public event TftpServerEventHandler OnReadRequest;

        public event TftpServerEventHandler OnWriteRequest;

        /// <summary>
        /// Binds the port and starts listening on a background thread. Further calls do nothing.
        /// Throws SocketException if the port cannot be bound (port 69 needs privileges on most systems).
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                if (socket != null)
                {
                    return;
                }
                socket = new UdpClient(new IPEndPoint(IPAddress.Any, DefaultServerPort));
                Thread listener = new Thread(Listen) { IsBackground = true, Name = "TftpServer:" + DefaultServerPort };
                listener.Start(socket);
            }
        }

        private void Listen(object state)
        {
            UdpClient listener = (UdpClient)state;
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet;
                try
                {
                    packet = listener.Receive(ref client);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset || ex.SocketErrorCode == SocketError.MessageSize)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                HandleRequest(listener, packet, client);
            }
        }

        private void HandleRequest(UdpClient listener, byte[] packet, IPEndPoint client)
        {
            ushort opcode = packet.Length >= 2 ? (ushort)(packet[0] << 8 | packet[1]) : (ushort)0;
            if (opcode != TftpTransfer.ReadRequest && opcode != TftpTransfer.WriteRequest)
            {
                return;
            }
            string[] fields = TftpTransfer.ParseStrings(packet, 2);
            if (fields.Length < 2 || fields[0].Length == 0)
            {
                TftpTransfer.SendError(listener, client, new TftpErrorPacket(4, "Malformed request"));
                return;
            }
            string mode = fields[1].ToLowerInvariant();
            if (mode != "octet" && mode != "netascii")
            {
                TftpTransfer.SendError(listener, client, new TftpErrorPacket(0, "Unsupported transfer mode: " + fields[1]));
                return;
            }

            TftpTransfer transfer = new TftpTransfer(opcode == TftpTransfer.ReadRequest, fields[0], client);
            TftpServerEventHandler handler = opcode == TftpTransfer.ReadRequest ? OnReadRequest : OnWriteRequest;
            if (handler == null)
            {
                transfer.Cancel(new TftpErrorPacket(0, "No handler for this request"));
                return;
            }
            try
            {
                handler(transfer, client);
            }
            catch (Exception ex)
            {
                transfer.Cancel(new TftpErrorPacket(0, ex.Message));
            }
        }
    }
}

// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS), which no registry serves here: only the members that DeviceCommunication calls.
using System;
using System.Net.Sockets;
using System.Threading;

namespace NationalInstruments.VisaNS
{
    /// <summary>
    /// A raw TCP socket resource, "TCPIP[n]::host::port::SOCKET", over System.Net.Sockets.
    /// </summary>
    public class TcpipSocket : MessageBasedSession
    {
        private readonly TcpClient client;

        /// <summary>
        /// Connects within the default timeout. A refused or unknown host throws VisaException
        /// (resource not found); no answer in time throws VisaException (timeout).
        /// </summary>
        internal TcpipSocket(string resourceName, short interfaceNumber, string host, int port)
            : base(resourceName, HardwareInterfaceType.Tcpip, interfaceNumber)
        {
            client = new TcpClient();
            try
            {
                using (CancellationTokenSource cancel = new CancellationTokenSource(Timeout))
                {
                    client.ConnectAsync(host, port, cancel.Token).AsTask().GetAwaiter().GetResult();
                }
            }
            catch (OperationCanceledException ex)
            {
                client.Dispose();
                throw new VisaException(VisaException.Timeout, "Timeout connecting to " + resourceName, ex);
            }
            catch (Exception ex)
            {
                client.Dispose();
                throw new VisaException(VisaException.ResourceNotFound, "Cannot connect to " + resourceName + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// TcpipNodelay and TcpipKeepalive set the socket options; other attributes are ignored.
        /// </summary>
        public override void SetAttributeBoolean(AttributeType attribute, bool value)
        {
            CheckOpen();
            // Attributes other than these two change nothing in this stub, whereas NI-VISA applies
            // any attribute the session supports and throws VisaException for one it does not.
            if (attribute == AttributeType.TcpipNodelay)
            {
                client.NoDelay = value;
            }
            else if (attribute == AttributeType.TcpipKeepalive)
            {
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value);
            }
        }

        protected override void WriteRaw(byte[] data)
        {
            try
            {
                client.Client.SendTimeout = Timeout < 0 ? 0 : Math.Max(Timeout, 1);
                int sent = 0;
                while (sent < data.Length)
                {
                    sent += client.Client.Send(data, sent, data.Length - sent, SocketFlags.None);
                }
            }
            catch (SocketException ex)
            {
                throw Translate(ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new VisaException(VisaException.ConnectionLost, "Connection lost: " + ResourceName, ex);
            }
        }

        protected override int ReadRaw(byte[] buffer, int offset, int count, int timeoutMs)
        {
            try
            {
                Socket socket = client.Client;
                if (timeoutMs == 0 && socket.Available == 0)
                {
                    throw new VisaException(VisaException.Timeout, "Timeout reading from " + ResourceName);
                }
                socket.ReceiveTimeout = timeoutMs < 0 ? 0 : Math.Max(timeoutMs, 1);
                int read = socket.Receive(buffer, offset, count, SocketFlags.None);
                if (read == 0)
                {
                    throw new VisaException(VisaException.ConnectionLost, "Connection closed by " + ResourceName);
                }
                return read;
            }
            catch (SocketException ex)
            {
                throw Translate(ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new VisaException(VisaException.ConnectionLost, "Connection lost: " + ResourceName, ex);
            }
        }

        protected override void DiscardInput()
        {
            try
            {
                byte[] scratch = new byte[4096];
                while (client.Client.Available > 0)
                {
                    client.Client.Receive(scratch);
                }
            }
            catch (SocketException ex)
            {
                throw Translate(ex);
            }
        }

        protected override void Close()
        {
            client.Dispose();
        }

        private VisaException Translate(SocketException ex)
        {
            if (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
            {
                return new VisaException(VisaException.Timeout, "Timeout on " + ResourceName, ex);
            }
            return new VisaException(VisaException.ConnectionLost, "Connection lost: " + ResourceName + ": " + ex.Message, ex);
        }
    }
}

// Stand-in for the Tftp.Net library, which no registry serves here: the transfer behind ITftpTransfer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    /// <summary>
    /// One RFC 1350 transfer over its own UDP socket (a new ephemeral port, the server's transfer ID).
    /// Each DATA block (read) or ACK (write) is retransmitted after RetryTimeoutMs without an answer,
    /// up to MaxRetries times, and then the transfer fails.
    /// </summary>
    internal sealed class TftpTransfer : ITftpTransfer
    {
        internal const byte ReadRequest = 1;
        internal const byte WriteRequest = 2;
        private const byte DataPacket = 3;
        private const byte AckPacket = 4;
        private const byte ErrorPacket = 5;
        private const int BlockSize = 512;
        private const int RetryTimeoutMs = 1000;
        private const int MaxRetries = 5;

        private readonly bool isRead;
        private readonly IPEndPoint client;
        private readonly object sync = new object();
        private UdpClient socket;
        private Stream stream;
        private bool started;
        private bool ended;

        internal TftpTransfer(bool isRead, string filename, IPEndPoint client)
        {
            this.isRead = isRead;
            this.client = client;
            Filename = filename;
        }

        public event TftpProgressHandler OnProgress;

        public event TftpEventHandler OnFinished;

        public event TftpErrorHandler OnError;

        public string Filename { get; private set; }

        public void Start(Stream data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            lock (sync)
            {
                if (started || ended)
                {
                    throw new InvalidOperationException("The transfer was already started or cancelled.");
                }
                started = true;
                stream = data;
                socket = new UdpClient(0, client.AddressFamily);
            }
            Thread worker = new Thread(Run) { IsBackground = true, Name = "TftpTransfer:" + Filename };
            worker.Start();
        }

        public void Cancel(TftpErrorPacket reason)
        {
            lock (sync)
            {
                if (ended)
                {
                    return;
                }
                ended = true;
                if (socket == null)
                {
                    socket = new UdpClient(0, client.AddressFamily);
                }
                SendError(socket, client, reason ?? new TftpErrorPacket(0, "Cancelled"));
                socket.Dispose();
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        internal static void SendError(UdpClient from, IPEndPoint to, TftpErrorPacket error)
        {
            byte[] message = Encoding.UTF8.GetBytes(error.ErrorMessage);
            byte[] packet = new byte[5 + message.Length];
            packet[1] = ErrorPacket;
            packet[2] = (byte)(error.ErrorCode >> 8);
            packet[3] = (byte)error.ErrorCode;
            message.CopyTo(packet, 4);
            try
            {
                from.Send(packet, packet.Length, to);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Splits the zero-terminated strings that start at offset (a request's file name, mode and options).
        /// </summary>
        internal static string[] ParseStrings(byte[] packet, int offset)
        {
            List<string> fields = new List<string>();
            int start = offset;
            for (int i = offset; i < packet.Length; i++)
            {
                if (packet[i] == 0)
                {
                    fields.Add(Encoding.UTF8.GetString(packet, start, i - start));
                    start = i + 1;
                }
            }
            return fields.ToArray();
        }

        private void Run()
        {
            try
            {
                if (isRead)
                {
                    Send();
                }
                else
                {
                    Receive();
                }
            }
            catch (Exception ex)
            {
                if (!IsEnded())
                {
                    SendError(socket, client, new TftpErrorPacket(0, ex.Message));
                    Fail(ex.Message);
                }
            }
        }

        /// <summary>
        /// Read request: send the stream in 512-byte blocks, each after the ACK of the one before.
        /// A block shorter than 512 bytes (possibly empty) is the last.
        /// </summary>
        private void Send()
        {
            long total = stream.CanSeek ? stream.Length - stream.Position : -1;
            long sent = 0;
            ushort block = 1;
            while (true)
            {
                byte[] data = new byte[BlockSize];
                int length = 0;
                int read;
                while (length < BlockSize && (read = stream.Read(data, length, BlockSize - length)) > 0)
                {
                    length += read;
                }
                byte[] packet = new byte[4 + length];
                packet[1] = DataPacket;
                packet[2] = (byte)(block >> 8);
                packet[3] = (byte)block;
                Array.Copy(data, 0, packet, 4, length);
                if (!Exchange(packet, AckPacket, block))
                {
                    return;
                }
                sent += length;
                RaiseProgress(sent, total);
                if (length < BlockSize)
                {
                    Finish();
                    return;
                }
                block++;
            }
        }

        /// <summary>
        /// Write request: acknowledge with block 0, then write each DATA block in order and ACK it.
        /// A block shorter than 512 bytes is the last. A repeated block is only acknowledged again.
        /// </summary>
        private void Receive()
        {
            long received = 0;
            ushort block = 0;
            while (true)
            {
                byte[] ack = new byte[] { 0, AckPacket, (byte)(block >> 8), (byte)block };
                ushort next = (ushort)(block + 1);
                byte[] packet = ExchangeForData(ack, next);
                if (packet == null)
                {
                    return;
                }
                int length = packet.Length - 4;
                stream.Write(packet, 4, length);
                received += length;
                block = next;
                if (length < BlockSize)
                {
                    socket.Send(new byte[] { 0, AckPacket, (byte)(block >> 8), (byte)block }, 4, client);
                    stream.Flush();
                    RaiseProgress(received, -1);
                    Finish();
                    return;
                }
                RaiseProgress(received, -1);
            }
        }

        /// <summary>
        /// Sends the packet and waits for an answer of the given opcode and block, sending it again
        /// on each timeout. Returns false (after raising OnError where due) if the transfer ended.
        /// </summary>
        private bool Exchange(byte[] packet, ushort opcode, ushort block)
        {
            for (int attempt = 0; attempt <= MaxRetries; attempt++)
            {
                socket.Send(packet, packet.Length, client);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(RetryTimeoutMs);
                byte[] answer;
                while ((answer = ReceiveFromClient(deadline)) != null)
                {
                    if (answer.Length >= 4 && Opcode(answer) == opcode && Block(answer) == block)
                    {
                        return true;
                    }
                }
                if (IsEnded())
                {
                    return false;
                }
            }
            Fail("Timeout: no answer from " + client + " after " + (MaxRetries + 1) + " tries");
            return false;
        }

        /// <summary>
        /// Sends the ACK and waits for DATA with the given block; a repeat of the block before gets
        /// the ACK again. Returns null if the transfer ended.
        /// </summary>
        private byte[] ExchangeForData(byte[] ack, ushort block)
        {
            for (int attempt = 0; attempt <= MaxRetries; attempt++)
            {
                socket.Send(ack, ack.Length, client);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(RetryTimeoutMs);
                byte[] answer;
                while ((answer = ReceiveFromClient(deadline)) != null)
                {
                    if (answer.Length >= 4 && Opcode(answer) == DataPacket && answer.Length <= 4 + BlockSize)
                    {
                        if (Block(answer) == block)
                        {
                            return answer;
                        }
                        if (Block(answer) == (ushort)(block - 1))
                        {
                            socket.Send(ack, ack.Length, client);
                        }
                    }
                }
                if (IsEnded())
                {
                    return null;
                }
            }
            Fail("Timeout: no data from " + client + " after " + (MaxRetries + 1) + " tries");
            return null;
        }

        /// <summary>
        /// Returns the next packet from the client before the deadline, or null on timeout, on an
        /// ERROR packet from the client (OnError is raised) or when the transfer was cancelled.
        /// Packets from any other address or port get an ERROR 5 (unknown transfer ID).
        /// </summary>
        private byte[] ReceiveFromClient(DateTime deadline)
        {
            while (!IsEnded())
            {
                int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (wait <= 0)
                {
                    return null;
                }
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet;
                try
                {
                    socket.Client.ReceiveTimeout = wait;
                    packet = socket.Receive(ref from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                {
                    return null;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    continue;
                }
                catch (Exception) when (IsEnded())
                {
                    return null;
                }
                if (!from.Equals(client))
                {
                    SendError(socket, from, new TftpErrorPacket(5, "Unknown transfer ID"));
                    continue;
                }
                if (packet.Length >= 4 && Opcode(packet) == ErrorPacket)
                {
                    string message = Encoding.UTF8.GetString(packet, 4, packet.Length - 4).TrimEnd('\0');
                    Fail("Error " + Block(packet) + " from client: " + message);
                    return null;
                }
                return packet;
            }
            return null;
        }

        private static ushort Opcode(byte[] packet)
        {
            return (ushort)(packet[0] << 8 | packet[1]);
        }

        private static ushort Block(byte[] packet)
        {
            return (ushort)(packet[2] << 8 | packet[3]);
        }

        private bool IsEnded()
        {
            lock (sync)
            {
                return ended;
            }
        }

        /// <summary>
        /// Marks the transfer ended and releases the socket and stream. False if it had already ended.
        /// </summary>
        private bool End()
        {
            lock (sync)
            {
                if (ended)
                {
                    return false;
                }
                ended = true;
                socket.Dispose();
                stream.Dispose();
                return true;
            }
        }

        private void Finish()
        {
            if (End() && OnFinished != null)
            {
                Raise(() => OnFinished(this));
            }
        }

        private void Fail(string message)
        {
            if (End() && OnError != null)
            {
                Raise(() => OnError(this, new TftpTransferError(message)));
            }
        }

        private void RaiseProgress(long transferred, long total)
        {
            if (OnProgress != null)
            {
                OnProgress(this, new TftpTransferProgress(transferred, total));
            }
        }

        /// <summary>
        /// Runs a final event handler; its exceptions cannot reach anyone, so they are dropped.
        /// </summary>
        private static void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception)
            {
            }
        }
    }
}

// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS), which no registry serves here: only the members that DeviceCommunication calls.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace NationalInstruments.VisaNS
{
    /// <summary>
    /// An open VISA resource.
    /// </summary>
    public abstract class Session : IDisposable
    {
        private int timeout = 2000;

        protected Session(string resourceName, HardwareInterfaceType interfaceType, short interfaceNumber)
        {
            ResourceName = resourceName;
            HardwareInterfaceType = interfaceType;
            HardwareInterfaceNumber = interfaceNumber;
        }

        public string ResourceName { get; private set; }

        public HardwareInterfaceType HardwareInterfaceType { get; private set; }

        public short HardwareInterfaceNumber { get; private set; }

        /// <summary>
        /// The interface name, for example "TCPIP0" or "ASRL3".
        /// </summary>
        public string HardwareInterfaceName
        {
            get
            {
                string prefix = HardwareInterfaceType == HardwareInterfaceType.Serial ? "ASRL" : HardwareInterfaceType.ToString().ToUpperInvariant();
                return prefix + HardwareInterfaceNumber.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// I/O timeout in milliseconds. 0 fails at once when no data is there; a negative value waits forever.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Accepted and ignored unless a session type gives the attribute a meaning.
        /// </summary>
        public virtual void SetAttributeBoolean(AttributeType attribute, bool value)
        {
            CheckOpen();
        }

        /// <summary>
        /// Accepted and ignored.
        /// </summary>
        public virtual void SetAttributeInt16(AttributeType attribute, short value)
        {
            CheckOpen();
        }

        /// <summary>
        /// Aborts pending operations. Nothing runs asynchronously here, so this does nothing.
        /// </summary>
        public void Terminate()
        {
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                Close();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the transport. Called once, from Dispose.
        /// </summary>
        protected abstract void Close();

        protected void CheckOpen()
        {
            if (IsDisposed)
            {
                throw new VisaException(VisaException.InvalidObject, "The session " + ResourceName + " is closed.");
            }
        }
    }

    /// <summary>
    /// A session that exchanges messages. Strings are 8-bit (Latin-1). A string written without a
    /// trailing "\n" gets one; byte arrays are sent as given. Reads without a count, and string reads,
    /// end at "\n" (which is kept) or after DefaultBufferSize (or the count) bytes; a byte read with
    /// a count returns exactly that many bytes. Timeout covers a whole read.
    /// </summary>
    public abstract class MessageBasedSession : Session
    {
        private const byte TermChar = (byte)'\n';
        private readonly byte[] pending = new byte[4096];
        private int pendingOffset;
        private int pendingCount;

        protected MessageBasedSession(string resourceName, HardwareInterfaceType interfaceType, short interfaceNumber)
            : base(resourceName, interfaceType, interfaceNumber)
        {
            DefaultBufferSize = 1024;
            IOProtocol = IOProtocol.Normal;
        }

        /// <summary>
        /// Largest number of bytes a read without a count returns.
        /// </summary>
        public int DefaultBufferSize { get; set; }

        public IOProtocol IOProtocol { get; set; }

        public void Write(string data)
        {
            string text = data ?? string.Empty;
            Write(Encoding.Latin1.GetBytes(text.EndsWith("\n", StringComparison.Ordinal) ? text : text + "\n"));
        }

        public void Write(byte[] data)
        {
            CheckOpen();
            WriteRaw(data ?? new byte[0]);
        }

        public string ReadString()
        {
            return ReadString(DefaultBufferSize);
        }

        public string ReadString(int countToRead)
        {
            return Encoding.Latin1.GetString(Read(countToRead, true));
        }

        public byte[] ReadByteArray()
        {
            return Read(DefaultBufferSize, true);
        }

        public byte[] ReadByteArray(int countToRead)
        {
            return Read(countToRead, false);
        }

        public string Query(string data)
        {
            Write(data);
            return ReadString();
        }

        public string Query(string data, int countToRead)
        {
            Write(data);
            return ReadString(countToRead);
        }

        public byte[] Query(byte[] data)
        {
            Write(data);
            return ReadByteArray();
        }

        public byte[] Query(byte[] data, int countToRead)
        {
            Write(data);
            return ReadByteArray(countToRead);
        }

        /// <summary>
        /// Device clear: drops unread input.
        /// </summary>
        public void Clear()
        {
            Flush(BufferTypes.InBuffer, true);
        }

        /// <summary>
        /// InBuffer drops all unread input. OutBuffer sends (or with discard drops) what is not yet sent.
        /// </summary>
        public void Flush(BufferTypes buffers, bool discard)
        {
            CheckOpen();
            if ((buffers & BufferTypes.InBuffer) != 0)
            {
                pendingOffset = 0;
                pendingCount = 0;
                DiscardInput();
            }
            if ((buffers & BufferTypes.OutBuffer) != 0)
            {
                FlushOutput(discard);
            }
        }

        /// <summary>
        /// Accepted and ignored: buffers here grow as needed.
        /// </summary>
        public void SetBufferSize(BufferTypes buffers, int size)
        {
            CheckOpen();
        }

        /// <summary>
        /// Sends all bytes, or throws VisaException.
        /// </summary>
        protected abstract void WriteRaw(byte[] data);

        /// <summary>
        /// Waits up to timeoutMs (negative: forever) for at least one byte and returns how many were
        /// read. Throws VisaException on timeout or when the connection is gone.
        /// </summary>
        protected abstract int ReadRaw(byte[] buffer, int offset, int count, int timeoutMs);

        protected abstract void DiscardInput();

        protected virtual void FlushOutput(bool discard)
        {
        }

        private byte[] Read(int countToRead, bool stopAtTermChar)
        {
            CheckOpen();
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(Timeout, 0));
            MemoryStream result = new MemoryStream();
            while (result.Length < countToRead)
            {
                if (pendingCount == 0)
                {
                    int wait = Timeout < 0 ? -1 : (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds);
                    pendingOffset = 0;
                    pendingCount = ReadRaw(pending, 0, pending.Length, wait);
                }
                byte b = pending[pendingOffset++];
                pendingCount--;
                result.WriteByte(b);
                if (stopAtTermChar && b == TermChar)
                {
                    break;
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// A VXI-11 (TCPIP::host::INSTR) session. There is no VXI-11 driver here, so Open never returns one.
    /// </summary>
    public abstract class TcpipSession : MessageBasedSession
    {
        protected TcpipSession(string resourceName, short interfaceNumber)
            : base(resourceName, HardwareInterfaceType.Tcpip, interfaceNumber)
        {
        }
    }

    /// <summary>
    /// A GPIB instrument session. There is no GPIB driver here, so Open never returns one.
    /// </summary>
    public abstract class GpibSession : MessageBasedSession
    {
        protected GpibSession(string resourceName, short interfaceNumber, short primaryAddress)
            : base(resourceName, HardwareInterfaceType.Gpib, interfaceNumber)
        {
            PrimaryAddress = primaryAddress;
        }

        public short PrimaryAddress { get; private set; }

        public abstract void ControlRen(RenMode mode);
    }
}

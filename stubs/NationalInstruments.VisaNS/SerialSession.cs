// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS), which no registry serves here: only the members that DeviceCommunication calls.
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace NationalInstruments.VisaNS
{
    /// <summary>
    /// A serial resource, "ASRLn::INSTR", over System.IO.Ports.SerialPort. ASRLn is the port COMn on
    /// Windows and /dev/ttyS(n-1) on other systems. The port opens at 9600 baud, 8 data bits, no
    /// parity, one stop bit.
    /// </summary>
    public class SerialSession : MessageBasedSession
    {
        private readonly SerialPort port;

        /// <summary>
        /// Opens the port. A port that is missing or cannot be opened throws VisaException (resource not found).
        /// </summary>
        internal SerialSession(string resourceName, int number)
            : base(resourceName, HardwareInterfaceType.Serial, (short)number)
        {
            string portName = PortName(number);
            if (number < 1 || Array.IndexOf(SerialPort.GetPortNames(), portName) < 0 && !File.Exists(portName))
            {
                throw new VisaException(VisaException.ResourceNotFound, "Resource not found: " + resourceName + " (" + portName + ")");
            }
            port = new SerialPort(portName, 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            try
            {
                port.Open();
            }
            catch (Exception ex)
            {
                port.Dispose();
                throw new VisaException(VisaException.ResourceNotFound, "Cannot open " + resourceName + " (" + portName + "): " + ex.Message, ex);
            }
        }

        public int BaudRate
        {
            get { return port.BaudRate; }
            set { CheckOpen(); port.BaudRate = value; }
        }

        public Parity Parity
        {
            get { return (Parity)(int)port.Parity; }
            set { CheckOpen(); port.Parity = (System.IO.Ports.Parity)(int)value; }
        }

        public StopBitType StopBits
        {
            get { return port.StopBits == System.IO.Ports.StopBits.Two ? StopBitType.Two : port.StopBits == System.IO.Ports.StopBits.OnePointFive ? StopBitType.OneAndOneHalf : StopBitType.One; }
            set { CheckOpen(); port.StopBits = value == StopBitType.Two ? System.IO.Ports.StopBits.Two : value == StopBitType.OneAndOneHalf ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One; }
        }

        /// <summary>
        /// The system port name for ASRLn: "COMn" on Windows, "/dev/ttyS(n-1)" elsewhere.
        /// </summary>
        internal static string PortName(int number)
        {
            return OperatingSystem.IsWindows() ? "COM" + number.ToString(CultureInfo.InvariantCulture) : "/dev/ttyS" + (number - 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The n of ASRLn for a system port name, or 0 if the name does not map to a number.
        /// </summary>
        internal static int PortNumber(string portName)
        {
            int number;
            if (portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(portName.Substring(3), NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            if (portName.StartsWith("/dev/ttyS", StringComparison.Ordinal) && int.TryParse(portName.Substring(9), NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                return number + 1;
            }
            return 0;
        }

        protected override void WriteRaw(byte[] data)
        {
            try
            {
                port.WriteTimeout = Timeout < 0 ? SerialPort.InfiniteTimeout : Math.Max(Timeout, 1);
                port.Write(data, 0, data.Length);
            }
            catch (TimeoutException ex)
            {
                throw new VisaException(VisaException.Timeout, "Timeout writing to " + ResourceName, ex);
            }
            catch (Exception ex)
            {
                throw new VisaException(VisaException.IOError, "I/O error on " + ResourceName + ": " + ex.Message, ex);
            }
        }

        protected override int ReadRaw(byte[] buffer, int offset, int count, int timeoutMs)
        {
            try
            {
                if (timeoutMs == 0 && port.BytesToRead == 0)
                {
                    throw new TimeoutException();
                }
                port.ReadTimeout = timeoutMs < 0 ? SerialPort.InfiniteTimeout : Math.Max(timeoutMs, 1);
                return port.Read(buffer, offset, count);
            }
            catch (TimeoutException ex)
            {
                throw new VisaException(VisaException.Timeout, "Timeout reading from " + ResourceName, ex);
            }
            catch (Exception ex)
            {
                throw new VisaException(VisaException.IOError, "I/O error on " + ResourceName + ": " + ex.Message, ex);
            }
        }

        protected override void DiscardInput()
        {
            port.DiscardInBuffer();
        }

        protected override void FlushOutput(bool discard)
        {
            if (discard)
            {
                port.DiscardOutBuffer();
            }
        }

        protected override void Close()
        {
            port.Dispose();
        }
    }
}

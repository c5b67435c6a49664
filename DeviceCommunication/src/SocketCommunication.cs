/*
 * Drives a test instrument over a raw TCP socket by sending ASCII, newline-terminated commands in
 * IEEE 488.2 style and reading newline-terminated replies. Connect stores the settings, opens the
 * socket and sends "*IDN?" through QueryString, then parses the reply into a
 * DeviceIdentificationInfo and marks the shared static status as connected. After that,
 * QueryString and WriteString do the command/reply exchanges under one shared semaphore, and both
 * can check the device's error state with "*ESR?" and "SYST:ERR?". Both rely on SocketQuery to
 * send a command and collect bytes up to a newline. Every socket-based method needs a successful
 * Connect first, because the socket exists only from then until DisConnect.
 */
namespace DeviceCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using DeviceCommunication.Entities;
    using DeviceCommunication.Exceptions;
    using NationalInstruments.VisaNS;

    /// <summary>
    /// Implements IDeviceCommunication for TCP socket connections. The serial and GPIB scanning
    /// members return empty objects or lists here, so the working path is Connect followed by
    /// QueryString and WriteString.
    /// </summary>
    public class SocketCommunication : IDeviceCommunication
    {
        /// <summary>
        /// Created by InitializeSocketSession during Connect and set to null by DisConnect. The
        /// query, read, write and timeout methods all dereference it, so they require a successful
        /// Connect first.
        /// </summary>
        private Socket mbSession;

        /// <summary>
        /// Stored by Connect before the resource name is built, because ConstructNiVisaResourceName
        /// and InitializeSocketSession read it and cast it to the concrete settings type.
        /// </summary>
        private ConnectionSettings connectionSettings;

        /// <summary>
        /// Static, so every instance shares one status: a DisConnect or identification on any
        /// instance changes what ConnectionStatus reports for all of them.
        /// </summary>
        private static DeviceConnectionStatus connectionStatus;
        private bool isSocketConnection;
        private int timeOut = 5000;
        /// <summary>
        /// Holds the receive timeout that WriteString saves before forcing 5000 ms for its error
        /// queries, so the caller's timeout can be put back afterwards.
        /// </summary>
        private int oldTimeOut = 5000;

        /// <summary>
        /// Filled in ascending order by the constructor.
        /// </summary>
        private List<int> BaudRates;
        private Product productParams;
        /// <summary>
        /// Null until UpdateDeviceParams loads a model file, and GetSimParameters returns it as is.
        /// </summary>
        private ProductSimulationParameters deviceParams;
        private DeviceIdentificationInfo deviceIdentificationInfo;
        private string hardWareInterfaceName;
        private CommunicationProtocol communicationProtocol;

        /// <summary>
        /// A one-permit semaphore taken by both QueryString and WriteString, so only one
        /// command/reply exchange runs at a time. SemaphoreSlim is not reentrant, so a method must
        /// not call either of them while it already holds the permit.
        /// </summary>
        private SemaphoreSlim _readSemaphore = new SemaphoreSlim(1, 1);
        private SemaphoreSlim _writeSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="SocketCommunication" /> class.
        /// </summary>
        public SocketCommunication()
        {
            BaudRates = new List<int>();
            BaudRates.Add(9600);
            BaudRates.Add(19200);
            BaudRates.Add(38400);
            BaudRates.Add(57600);
            BaudRates.Add(115200);
            BaudRates.Add(230400);
            BaudRates.Add(460800); // One model supports this baudrate so kept it for convenience
        }

        /// <summary>
        /// Define max current derating % to allow to calulate programmed current for series and parallel state of instrument
        /// </summary>
        public double MaxCurrentDeratingPercentage
        {
            get
            {
                // Parses the literal "0", so the property always returns 0.0.
                return double.Parse("0");
            }
        }

        /// <summary>
        /// Gets the connection status.
        /// </summary>
        public DeviceConnectionStatus ConnectionStatus
        {
            get
            {
                // Reads the static field, so it reflects the last identification or disconnect
                // made by any instance.
                return connectionStatus;
            }
        }

        /// <summary>
        /// Close the device connection
        /// </summary>
        public void DisConnect()
        {
            try
            {
                // The status and interface name are reset only after Close and Dispose succeed.
                // Any exception, including a null socket when nothing is connected, is swallowed
                // and leaves both unchanged.
                this.mbSession.Close();
                this.mbSession.Dispose();
                this.mbSession = null;

                connectionStatus = DeviceConnectionStatus.NotConnected;
                this.hardWareInterfaceName = "None";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Socket Query
        /// </summary>
        /// <param name="datatoRead">Command to be query</param>
        /// <param name="TermChar">Flag to check terminal character</param>
        /// <returns>String Response</returns>
        public string SocketQuery(string datatoRead, bool TermChar)
        {
            this.AppendSocketLog("Query Command - " + datatoRead + "\n");

            // Sends the text exactly as given, with no terminator added. QueryString and
            // WriteString append the "\n" themselves before calling this.
            this.mbSession.Send(Encoding.ASCII.GetBytes(datatoRead));
            // When TermChar is false the flag starts true, so the do-while runs once and returns
            // whatever the first Receive delivered up to a newline. When TermChar is true it keeps
            // receiving until a chunk contains a newline byte.
            var flag = !TermChar;
            List<byte> socketResult = new List<byte>();
            do
            {
                // Receive blocks until data arrives or ReceiveTimeout expires. An expiry throws a
                // SocketException, and QueryString treats that exception as a retryable timeout.
                var buffer = new byte[this.mbSession.ReceiveBufferSize];
                int received = this.mbSession.Receive(buffer);
                // A zero-byte receive means the peer closed the connection. It is turned into a
                // ConnectionReset SocketException, whose code is not the timeout code, so
                // QueryString reports "Connection Lost" instead of retrying.
                if (received == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                // Trims the buffer at the last non-zero byte instead of at the received count. For
                // example, 5 bytes "1.23\n" in an 8192-byte buffer give index 4 and a 5-byte
                // array, but trailing zero bytes inside real data are dropped as well.
                int totalBytes = Array.FindLastIndex(buffer, b => b != 0);
                Array.Resize(ref buffer, totalBytes + 1);

                this.AppendSocketLog("Data Received - " + Encoding.ASCII.GetString(buffer.ToArray()) + "\n");

                // Copies bytes up to and including the first newline (byte 10). Any bytes after
                // that newline in the same chunk are discarded, not kept for the next read.
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] == 10)
                    {
                        socketResult.Add(buffer[i]);
                        flag = true;
                        break;
                    }

                    socketResult.Add(buffer[i]);
                }
            }
            while (flag == false);

            // The decoded reply keeps its trailing "\n", so callers trim or replace it themselves.
            return Encoding.ASCII.GetString(socketResult.ToArray());
        }

        /// <summary>
        /// Read the socket data
        /// </summary>
        /// <returns>String Response</returns>
        public string SocketRead()
        {
            // Does one Receive with no loop and no semaphore, so the result may be only part of a
            // line. A zero-byte receive returns an empty string instead of throwing.
            List<byte> socketResult = new List<byte>();

            var buffer = new byte[this.mbSession.ReceiveBufferSize];
            int received = this.mbSession.Receive(buffer);

            // Bounded by the received count, unlike SocketQuery, and stops after the first
            // newline, which is kept in the result.
            for (int i = 0; i < received; i++)
            {
                if (buffer[i] == 10)
                {
                    socketResult.Add(buffer[i]);
                    break;
                }

                socketResult.Add(buffer[i]);
            }

            return Encoding.ASCII.GetString(socketResult.ToArray()); ;
        }

        /// <summary>
        /// Queries device
        /// </summary>
        /// <param name="dataToRead">Data to write</param>
        /// <param name="errorCheck">Perform error checking</param>
        /// <returns>String response</returns>
        public string QueryString(string dataToRead, bool errorCheck = false)
        {
            // Blocks until the shared permit is free. The finally block releases it on every exit
            // path.
            this._readSemaphore.Wait();

            // Two attempts in total, and only a receive timeout leads to the second one. Every
            // other failure leaves the loop by throwing.
            double MaxRetryCountOnTimedOut = 2;

            string result = string.Empty;

            try
            {
                for (int i = 1; i <= MaxRetryCountOnTimedOut; i++)
                {
                    try
                    {
                        // Guarantees exactly one terminator. A command that already ends in "\n"
                        // is sent unchanged.
                        dataToRead = !dataToRead.EndsWith("\n") ? dataToRead + "\n" : dataToRead;

                        // FlushBuffers has no body, so nothing is discarded from the socket before
                        // the query is sent.
                        this.FlushBuffers();
                        // Array fetches of voltage or current are detected by a case-insensitive
                        // substring match anywhere in the command.
                        if (dataToRead.ToLowerInvariant().Contains("fetc:arr:volt?") || dataToRead.ToLowerInvariant().Contains("fetc:arr:curr?"))
                        {
                            // An array fetch is long, so the receive timeout is raised while it is read.
                            int receiveTimeout = this.mbSession.ReceiveTimeout;
                            // 100000 ms, so the large block reply is not cut short by the normal
                            // 5000 ms receive timeout set at connect.
                            this.mbSession.ReceiveTimeout = 100000;
                            Thread.Sleep(100);
                            // TermChar false means a single Receive, so the first chunk of the
                            // block may arrive without its end.
                            result = this.SocketQuery(dataToRead, false);
                            // IEEE 488.2 definite-length block data starts with '#'. If the first
                            // reply does not, the command is sent once more and that second reply
                            // is used as the start.
                            if (!result.StartsWith("#"))
                            {
                                result = this.SocketQuery(dataToRead, false);
                            }

                            // Keeps appending single SocketRead chunks until at least 16393
                            // characters have been collected. If the device sends fewer, Receive
                            // eventually times out and the SocketException takes the retry path.
                            while (result.Length < 16393)
                            {
                                result += this.SocketRead();
                            }

                            if (result.Length > 16393)
                            {
                                // Overshoot from the last chunk is cut, so a successful array
                                // fetch always returns exactly 16393 characters.
                                result = result.Substring(0, 16393);
                            }

                            // Puts back the timeout saved before the fetch, and the pause that
                            // follows gives the device a gap before the next command.
                            this.mbSession.ReceiveTimeout = receiveTimeout;

                            Thread.Sleep(100);
                        }
                        else
                        {
                            // Normal replies are read until a newline arrives, across as many
                            // receives as needed.
                            result = this.SocketQuery(dataToRead, true);
                        }

                        if (errorCheck)
                        {
                            string formattedResult = string.Empty;
                            int errorQueueCount;
                            string error = string.Empty;
                            string errors = string.Empty;
                            // "*ESR?" returns the standard event status register as an integer,
                            // such as "+32\n" giving 32. A reply that fails to parse leaves 0,
                            // which is treated as no error, so "SYST:ERROR?" is only asked for a
                            // non-zero register.
                            int.TryParse(this.SocketQuery("*ESR?\n", true).Replace("\n", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out errorQueueCount);
                            if (errorQueueCount > 0)
                            {
                                error = this.SocketQuery("SYST:ERROR?\n", true);

                                // Any error reply without "no error" (case-insensitive) replaces
                                // the result and fails the query. The DeviceReadException is
                                // caught below and rethrown with the same message.
                                if (!error.ToLowerInvariant().Contains("no error"))
                                {
                                    result = error;
                                    throw new DeviceReadException { Message = error, ErrorCode = error };
                                }
                            }
                        }

                        // Leaves the retry loop after the first successful attempt.
                        break;
                    }
                    catch (SocketException ex)
                    {
                        // 10060 is the Winsock timed-out code. Any other socket error, including
                        // the ConnectionReset raised for a closed peer, becomes
                        // DeviceCommunicationException "Connection Lost".
                        if (ex.ErrorCode != 10060)
                        {
                            throw new DeviceCommunicationException { Message = "Connection Lost" };
                        }
                        else if (ex.ErrorCode == 10060)
                        {
                            try
                            {
                                string formattedResult = string.Empty;
                                int errorQueueCount;
                                string error = string.Empty;
                                string errors = string.Empty;
                                // After a timeout the device's status register is checked first. A
                                // reported device error is thrown from inside this catch block, so
                                // it skips the sibling catch clauses and reaches the caller as
                                // that DeviceReadException.
                                int.TryParse(this.SocketQuery("*ESR?\n", true).Replace("\n", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out errorQueueCount);
                                if (errorQueueCount > 0)
                                {
                                    error = this.SocketQuery("SYST:ERROR?\n", true);

                                    if (!error.ToLowerInvariant().Contains("no error"))
                                    {
                                        result = error;
                                        throw new DeviceReadException { Message = error, ErrorCode = error };
                                    }
                                }

                                // Waits 100 ms before the next attempt. For example, if attempt 1
                                // times out with "*ESR?" at 0, the loop moves on to attempt 2; a
                                // timeout there hits this check and rethrows the original
                                // SocketException. The "*ESR?" query can itself time out and
                                // throw.
                                System.Threading.Thread.Sleep(100);
                                if (i == MaxRetryCountOnTimedOut)
                                {
                                    throw;
                                }
                            }
                            catch
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = ex.ErrorCode.ToString() };
                        }
                    }
                    catch (DeviceReadException de)
                    {
                        // Raised by the errorCheck path in the try block. It is rebuilt with the
                        // same message, and its ErrorCode converted to a string.
                        throw new DeviceReadException { Message = de.Message, ErrorCode = de.ErrorCode.ToString() };
                    }
                    catch (Exception)
                    {
                        // Any other failure, such as a null socket before Connect, is reported as
                        // a generic read failure without its cause.
                        throw new DeviceReadException { Message = "Read Operation failed" };
                    }
                }
            }
            catch (Exception ee)
            {
                throw ee;
            }
            finally
            {
                // Releasing in finally keeps one failed query from blocking every later
                // QueryString and WriteString call.
                this._readSemaphore.Release();
            }

            // On the normal path the reply still ends with "\n". An array fetch returns the
            // fixed-length block.
            return result;
        }

        /// <summary>
        /// Queries device and keeps at most countToRead characters of the reply
        /// </summary>
        /// <param name="dataToRead">Data to write</param>
        /// <param name="countToRead">Most characters to keep</param>
        /// <param name="errorCheck">Perform error checking</param>
        /// <returns>String response</returns>
        public string QueryString(string dataToRead, int countToRead, bool errorCheck = false)
        {
            string result = this.QueryString(dataToRead, errorCheck);
            // For example, "12.345\n" with countToRead 4 becomes "12.3". Shorter replies are
            // returned whole, newline included.
            return result.Length > countToRead ? result.Substring(0, countToRead) : result;
        }

        /// <summary>
        /// Reads one reply line from the socket
        /// </summary>
        /// <returns>String Response</returns>
        public string ReadString()
        {
            // Reads directly without taking the semaphore, so it can interleave with a QueryString
            // or WriteString running on another thread.
            return this.SocketRead();
        }

        /// <summary>
        /// Reads one reply line from the socket and keeps at most countToRead characters of it
        /// </summary>
        /// <param name="countToRead">Most characters to keep</param>
        /// <returns>String Response</returns>
        public string ReadString(int countToRead)
        {
            string result = this.SocketRead();
            // Same truncation rule as the counted QueryString, applied to a single, possibly
            // partial, SocketRead chunk.
            return result.Length > countToRead ? result.Substring(0, countToRead) : result;
        }

        private void FlushBuffers()
        {
        }

        private void AppendSocketLog(string text)
        {
            try
            {
                // Appends every logged command and reply to a fixed file on local disk. Any I/O
                // failure is ignored so logging never interrupts device communication.
                File.AppendAllText(@"d:\socketissue.txt", text);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Waits for operation to complete
        /// </summary>
        public void WaitForOperationCompletion()
        {
            // Polls "*OPC?" every 100 ms after a 10 ms first wait, for at most 100 polls, so about
            // 10 s plus query time. When the limit is reached it returns silently, so the caller
            // cannot tell completion from giving up.
            int count = 0;
            Thread.Sleep(10);
            while (!this.OperationCompleted())
            {
                if (count >= 100)
                {
                    break;
                }

                Thread.Sleep(100);
                count++;
            }
        }

        /// <summary>
        /// Sets the device in particular mode
        /// </summary>
        /// <param name="data">Data to be set in device</param>
        public void WriteString(string data, bool errorCheck = false)
        {
            // Uses the same permit as QueryString, so a write sequence and its error checks are
            // never split by another query.
            this._readSemaphore.Wait();

            string error = string.Empty;
            string errors = string.Empty;
            string formattedResult = string.Empty;
            int errorQueueCount = 0;

            try
            {
                // Each ';'-separated part is sent as its own line. For example, ":VOLT 5;:CURR 1"
                // sends "VOLT 5\n" then "CURR 1\n", since leading colons are stripped, and empty
                // parts such as the one after a trailing ';' are skipped.
                var dataArray = data.Split(';');
                for (int index = 0; index < dataArray.Count(); index++)
                {
                    string command = dataArray[index];

                    command = dataArray[index].TrimStart(':');

                    if (!string.IsNullOrEmpty(command))
                    {
                        command = !command.EndsWith("\n") ? command + "\n" : command;
                        this.mbSession.Send(Encoding.ASCII.GetBytes(command));

                        this.AppendSocketLog("Write Command - " + command + "\n");

                        // Fixed pauses after each command give the device time to act before the
                        // next command or error query: 8000 ms after a reset, 600 ms after an
                        // output command and 50 ms otherwise. The prefix match is
                        // case-insensitive.
                        if (command.ToLowerInvariant().StartsWith("*rst"))
                        {
                            System.Threading.Thread.Sleep(8000);
                        }
                        else if (command.ToLowerInvariant().StartsWith("outp"))
                        {
                            System.Threading.Thread.Sleep(600);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(50);
                        }

                        if (errorCheck)
                        {
                            // Saves the caller's receive timeout and forces 5000 ms for the error
                            // queries. It is restored after the check, or in the SocketException
                            // handler.
                            oldTimeOut = this.mbSession.ReceiveTimeout;
                            this.mbSession.ReceiveTimeout = 5000;
                            // A non-zero event status register means the first "SYST:ERR?" reply
                            // is kept as the error to judge. An unparsable reply counts as 0.
                            int.TryParse(this.SocketQuery("*ESR?\n", true).Replace("\n", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out errorQueueCount);
                            if (errorQueueCount > 0)
                            {
                                error = this.SocketQuery("SYST:ERR?\n", true);

                                // The rest of the error queue is read until it reports no error.
                                bool flag = false;
                                // Reads at least one more "SYST:ERR?" reply and continues until a
                                // reply contains "no error", which empties the queue before the
                                // next command.
                                do
                                {
                                    string result = this.SocketQuery("SYST:ERR?\n", true);

                                    if (result.ToLowerInvariant().Contains("no error"))
                                    {
                                        flag = true;
                                    }
                                }
                                while (!flag);

                                // "Too much data", which a unidirectional DC2k unit reports, does not fail the write.
                                if (!error.ToLowerInvariant().Contains("no error") && !error.ToLowerInvariant().Contains("too much data") && !string.IsNullOrEmpty(error) && error.Split(',')[0] != "0")
                                {
                                    throw new DeviceWriteException { Message = error };
                                }
                            }
                            else
                            {
                                // With a zero status register, one "SYST:ERR?" reply is still read
                                // and discarded.
                                this.SocketQuery("SYST:ERR?\n", true);
                            }

                            this.mbSession.ReceiveTimeout = oldTimeOut;
                        }
                    }
                }
            }
            catch (SocketException se)
            {
                // A socket failure restores the saved timeout and is reported as a lost
                // connection, with no retry.
                this.mbSession.ReceiveTimeout = oldTimeOut;
                throw new DeviceCommunicationException { Message = "Connection Lost" };
            }
            catch (DeviceWriteException We)
            {
                // Strips newlines from the device's error text so the message is a single line.
                throw new DeviceWriteException { Message = We.Message.Replace("\n", "") };
            }
            catch (Exception)
            {
                // Any other failure, such as a null socket, becomes a generic write failure.
                throw new DeviceWriteException { Message = "Write Operation failed" };
            }
            finally
            {
                this._readSemaphore.Release();
            }
        }

        /// <summary>
        /// Reads "SYST:ERROR?" replies through SocketQuery, without the semaphore, until one
        /// contains "no error" or is empty.
        /// </summary>
        private void ClearErrorQueue()
        {
            string formattedResult = string.Empty;
            string error = string.Empty;

            bool dowhile = true;
            while (dowhile)
            {
                error = this.SocketQuery("SYST:ERROR?\n", true);
                if (error.ToLowerInvariant().Contains("no error") || string.IsNullOrEmpty(error))
                {
                    dowhile = false;
                }
            }
        }

        private string ErrorStatus()
        {
            bool flag = false;

            string error = string.Empty;

            do
            {
                try
                {
                    string strError = this.QueryDevice("SYST:ERROR?\n");
                    if (!string.IsNullOrEmpty(strError))
                    {
                        error += strError;
                    }
                    else
                    {
                        flag = true;
                    }
                }
                catch (SocketException s)
                {
                    if (s.ErrorCode == 10060)
                    {
                        string strError = this.QueryDevice("SYST:ERROR?\n");
                        if (!string.IsNullOrEmpty(strError))
                        {
                            error += strError;
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                }
            }
            while (flag);

            return error;
        }

        /// <summary>
        /// "*OPC?" answers 1 once pending operations have finished. Both "1" and "+1" count as done
        /// after the newline is trimmed, and any other reply means not yet. It goes through
        /// QueryString, so it takes the semaphore and can throw its exceptions.
        /// </summary>
        private bool OperationCompleted()
        {
            bool value = false;
            string response = this.QueryString("*OPC?\n", false);
            response = response.TrimEnd('\n');
            if (response == "1" || response == "+1")
            {
                value = true;
            }
            else
            {
                value = false;
            }

            return value;
        }

        /// <summary>
        /// Scans for the devices connected.
        /// </summary>
        /// <returns>Device Identication Info</returns>
        public List<DeviceIdentificationInfo> GetConnectedDevices()
        {
            // Returns a new empty list without scanning.
            return new List<DeviceIdentificationInfo>();
        }

        /// <summary>
        /// Connects the device with the specifed parameters.
        /// </summary>
        /// <param name="connectionSettings">Connection Settings - Holds the values for connection</param>
        /// <returns>Basic info of the connected device</returns>
        public DeviceIdentificationInfo Connect(ConnectionSettings connectionSettings)
        {
            // A fresh object is always returned. It stays empty when the settings are null or when
            // identification fails with anything other than a SocketException.
            DeviceIdentificationInfo deviceIdentificationInfo = new DeviceIdentificationInfo();

            try
            {
                if (connectionSettings != null)
                {
                    // ValidateConnectionParameters returns true, so this exception is never raised
                    // here.
                    if (!this.ValidateConnectionParameters())
                    {
                        throw new InvalidConnectionParameterException();
                    }

                    this.connectionSettings = connectionSettings;
                    string resourceName = string.Empty;

                    // Passing true builds the "::SOCKET" form of the TCP resource name. The name
                    // is used only as the connection string recorded on the result.
                    resourceName = this.ConstructNiVisaResourceName(true);
                    this.InitializeSocketSession();

                    this.IdentifyDevice(deviceIdentificationInfo, resourceName);
                }
            }
            catch (SocketException se)
            {
                // A socket failure while connecting or identifying disposes the socket and
                // surfaces as DeviceConnectionException.
                mbSession.Dispose();
                throw new DeviceConnectionException { Message = "Connection Lost" };
            }
            catch (Exception)
            {
                // Every other failure, such as a malformed "*IDN?" model field or non-TCP
                // settings, is swallowed after disposing the socket. The field still refers to the
                // disposed socket, so the caller should check ConnectionStatus.
                if (this.mbSession != null)
                {
                    this.mbSession.Dispose();
                }
            }

            return deviceIdentificationInfo;
        }

        /// <summary>
        /// Sends "*IDN?" and fills the given object only when the reply has exactly six
        /// comma-separated fields. With one attempt allowed, each catch clause below rethrows, and
        /// a reply with another field count leaves the object and status unchanged.
        /// </summary>
        private void IdentifyDevice(DeviceIdentificationInfo deviceIdentificationInfo, string resourceName)
        {
            // Identifies the device info

            int MaxRetryCountOnTimedOut = 1;
            for (int i = 1; i <= MaxRetryCountOnTimedOut; i++)
            {
                try
                {
                    // Turns literal backslash-n and backslash-r pairs into control characters.
                    // This command already holds a real newline, so it passes through unchanged.
                    string query = this.ReplaceCommonEscapeSequences("*IDN?\n");

                    // The 200 ms pauses on each side of the query are plain delays around
                    // identification.
                    Thread.Sleep(200);

                    string response = this.QueryString(query);

                    Thread.Sleep(200);

                    if (string.IsNullOrEmpty(response) && i == MaxRetryCountOnTimedOut)
                    {
                        connectionStatus = DeviceConnectionStatus.NotConnected;
                        throw new DeviceConnectionException { Message = "Connection Lost" };
                    }

                    string[] responseArray = response.Split(',');

                    if (responseArray.Count() == 6)
                    {
                        deviceIdentificationInfo.DeviceConnectionString = resourceName;
                        deviceIdentificationInfo.Manufacturer = responseArray[0].Replace("\n", string.Empty);

                        // The model field must split on '-' into at least four parts, with parts 1
                        // to 3 numeric. Otherwise int.Parse or indexing throws, and Connect
                        // swallows that.
                        string[] Model = responseArray[1].Split('-');
                        deviceIdentificationInfo.Model = responseArray[1].Replace("\n", string.Empty);
                        deviceIdentificationInfo.Model = deviceIdentificationInfo.Model.Trim();

                        // Leading zeros are dropped from the numeric parts. For example,
                        // "ABC-1-02-3" gives "ABC" + "1" + "2" + "3" = "ABC123".
                        deviceIdentificationInfo.ModelID = (Model[0] + int.Parse(Model[1]).ToString() + int.Parse(Model[2]).ToString() + int.Parse(Model[3]).ToString()).Replace("\n", string.Empty);
                        deviceIdentificationInfo.SerialNo = responseArray[2].Replace("\n", string.Empty);
                        // Uses the fifth field, index 4. The sixth field is read by nothing.
                        deviceIdentificationInfo.FirmWareRevision = responseArray[4].Replace("\"\n", string.Empty);

                        // Keeps only the letters of ModelID, so "ABC123" gives "ABC".
                        // UpdateDeviceParams uses this value as the simulation folder name.
                        deviceIdentificationInfo.ProductRangeID = Regex.Replace(deviceIdentificationInfo.ModelID, "[^A-Z]+", string.Empty, RegexOptions.IgnoreCase);

                        connectionStatus = DeviceConnectionStatus.Connected;
                        this.hardWareInterfaceName = "TCPIP";
                        // The chassis address is fixed at 1 for socket connections.
                        deviceIdentificationInfo.ChassisAddress = 1;
                        break;
                    }
                }
                catch (SocketException se)
                {
                    if (i == MaxRetryCountOnTimedOut)
                    {
                        throw;
                    }
                }
                catch (DeviceCommunicationException de)
                {
                    if (i == MaxRetryCountOnTimedOut)
                    {
                        throw;
                    }
                }
            }
        }

        private void InitializeSocketSession()
        {
            // The 'as' cast yields null for non-TCP settings, which makes the endpoint line throw
            // a NullReferenceException that Connect swallows.
            TcpIpConnectionSettings tcpSetting = this.connectionSettings as TcpIpConnectionSettings;

            // IPv4 TCP stream. Connect blocks until the connection is made or refused; a refusal
            // throws a SocketException, which Connect reports as lost.
            this.mbSession = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint remoteEndPoint = new IPEndPoint(tcpSetting.Address, tcpSetting.PortNo);
            this.mbSession.Connect(remoteEndPoint);
            // The 5000 ms receive timeout is what SocketQuery runs into when a reply is late, and
            // it is the value QueryString's timeout retry reacts to.
            this.mbSession.SendTimeout = 1000;
            this.mbSession.ReceiveTimeout = 5000;
        }

        /// <summary>
        /// Gets the currenlty connected device information
        /// </summary>
        /// <returns>Device info of the connecte device</returns>
        public DeviceIdentificationInfo GetDeviceInfoOfConnectedDevice()
        {
            string query = this.ReplaceCommonEscapeSequences("*IDN?\n");

            // Uses SocketQuery directly, without the semaphore. Only a reply with exactly three
            // comma-separated fields is parsed, so the six-field reply that IdentifyDevice accepts
            // returns an empty object here.
            string[] response = this.SocketQuery(query, true).Split(',');

            DeviceIdentificationInfo deviceIdentificationInfo = new DeviceIdentificationInfo();

            if (response.Count() == 3)
            {
                deviceIdentificationInfo.Manufacturer = response[0];
                deviceIdentificationInfo.Model = response[1];
                deviceIdentificationInfo.FirmWareRevision = response[2];
            }

            return deviceIdentificationInfo;
        }

        /// <summary>
        /// Gets the name of the hardware interface of the connected device
        /// </summary>
        /// <returns>Hardware interface name</returns>
        public string GetHardWareInterfaceName()
        {
            // "TCPIP" after a successful identification, "None" after DisConnect, and null before
            // either.
            return this.hardWareInterfaceName;
        }

        /// <summary>
        /// Gets the communication protocol using which the device is connected
        /// </summary>
        /// <returns>CommunicationProtocol enum</returns>
        public CommunicationProtocol GetCommunicationProtocol()
        {
            // Set by ConstructNiVisaResourceName during Connect. Before that it holds the enum's
            // default value.
            return this.communicationProtocol;
        }

        /// <summary>
        /// Enables remote operation for LN Interface
        /// </summary>
        /// <returns>True/false depending on the firmware support</returns>
        public bool EnableLocalRemote(bool IsRemote)
        {
            // Returns true whatever the argument is.
            return true;
        }

        public void WriteStringCommand(string data, bool errorCheck = false)
        {
        }

        /// <summary>
        /// Method for string query from device
        /// </summary>
        /// <param name="data">Command to be write</param>
        /// <returns>Response of query string</returns>
        public string QueryStringCommand(string data)
        {
            string result = string.Empty;

            // Delegates to QueryString with error checking off, so the reply keeps its trailing
            // newline.
            return this.QueryString(data);
        }

        /// <summary>
        /// Sets the socket connection timeout
        /// </summary>
        /// <param name="timeout">Timeout in value</param>
        public void SetConnectionTimeout(int timeout)
        {
            // Value in milliseconds, used by later receives. QueryString's array fetch and
            // WriteString's error check replace it temporarily and restore it.
            this.mbSession.ReceiveTimeout = timeout;
        }

        /// <summary>
        /// Gets the current connection timeout
        /// </summary>
        /// <returns>Timeout in milliseconds</returns>
        public int GetConnectionTimeout()
        {
            // Reads the live socket value, so it throws if called before Connect.
            return this.mbSession.ReceiveTimeout;
        }

        /// <summary>
        /// Replaces the escaped standard escape sequences with the actual characters
        /// </summary>
        /// <param name="s">Command String</param>
        /// <returns>Replaced string</returns>
        private string ReplaceCommonEscapeSequences(string s)
        {
            // For example, the text "*IDN?\\n" with a backslash and 'n' becomes "*IDN?" followed
            // by a real newline.
            return s.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        /// <summary>
        /// Validates the Connection Parameter
        /// It is called just before initializing the session
        /// </summary>
        /// <returns>True/False</returns>
        private bool ValidateConnectionParameters()
        {
            // No check is made; the method returns true.
            return true;
        }

        /// <summary>
        /// Prepares the Resource Name for the NI Visa to construct session with
        /// </summary>
        /// <returns>Resource Name for the NI Visa</returns>
        private string ConstructNiVisaResourceName(bool tryForSocketConnection)
        {
            // Builds VISA-style resource strings. Serial and USB both give "ASRL<port>::INSTR" and
            // record Serial as the protocol, GPIB board 0 address 5 gives "GPIB0::5::INSTR", and
            // TCP gives "TCPIP::<address>::<port>::SOCKET" or the "inst0::INSTR" form. Any other
            // protocol returns an empty string and leaves communicationProtocol as it was.
            string resourceName = string.Empty;

            if (this.connectionSettings.CommunicationProtocol == CommunicationProtocol.Serial
                || this.connectionSettings.CommunicationProtocol == CommunicationProtocol.USB)
            {
                SerialConnectionSettings serialConnectionSettings = this.connectionSettings as SerialConnectionSettings;
                resourceName = "ASRL" + serialConnectionSettings.ComPortNo.ToString(CultureInfo.InvariantCulture) + "::INSTR";
                this.communicationProtocol = CommunicationProtocol.Serial;
            }
            else if (this.connectionSettings.CommunicationProtocol == CommunicationProtocol.IEEE488)
            {
                IEEE488ConnectionSettings iEEE488ConnectionSettings = this.connectionSettings as IEEE488ConnectionSettings;
                resourceName = "GPIB" + iEEE488ConnectionSettings.BoardID.ToString(CultureInfo.InvariantCulture) + "::" + iEEE488ConnectionSettings.PrimaryAddress.ToString(CultureInfo.InvariantCulture) + "::INSTR";
                this.communicationProtocol = CommunicationProtocol.IEEE488;
            }
            else if (this.connectionSettings.CommunicationProtocol == CommunicationProtocol.TcpIp)
            {
                TcpIpConnectionSettings tcpIpConnectionSettings = this.connectionSettings as TcpIpConnectionSettings;
                if (tryForSocketConnection)
                {
                    resourceName = "TCPIP::" + tcpIpConnectionSettings.Address.ToString() + "::" + tcpIpConnectionSettings.PortNo.ToString(CultureInfo.InvariantCulture) + "::SOCKET";
                }
                else
                {
                    resourceName = "TCPIP::" + tcpIpConnectionSettings.Address.ToString() + "::inst0::INSTR";
                }

                this.communicationProtocol = CommunicationProtocol.TcpIp;
            }

            return resourceName;
        }

        /// <summary>
        /// Gets all the Serial resources
        /// </summary>
        /// <returns>List of serial resources</returns>
        public List<string> GetSerialResources()
        {
            // Filters an empty list, so the result is always empty.
            List<string> visaResources = new string[] { }.ToList();
            return visaResources.Where(x => x.ToUpperInvariant().StartsWith("ASRL")).ToList();
        }

        /// <summary>
        /// Gets all the GPIB resources
        /// </summary>
        /// <returns> List of GPIB Resources </returns>
        public List<string> GetGPIBResources()
        {
            List<string> visaResources = new string[] { }.ToList();
            // Same as above: the filter runs over an empty list and returns nothing.
            return visaResources.Where(x => x.ToUpperInvariant().StartsWith("GPIB") && x.ToUpperInvariant().Contains("::INSTR")).ToList();
        }

        /// <summary>
        /// Query 
        /// </summary>
        /// <param name="command">Command to write</param>
        /// <returns>String result</returns>
        private string QueryDevice(string command)
        {
            // Returns an empty string without contacting the device.
            return string.Empty;
        }

        /// <summary>
        /// Scans for the device connected throug COMPort
        /// </summary>
        /// <param name="comPort">COM Port</param>
        /// <param name="baudRate">BaudRate</param>
        /// <returns>SerialConnectionDeviceInfo</returns>
        public SerialConnectionDeviceInfo ScanDeviceConnectedSerially(string comPort, int baudRate)
        {
            // Returns a new, unfilled object without scanning.
            return new SerialConnectionDeviceInfo();
        }

        /// <summary>
        /// Scans for the device connected throgh GPIB
        /// </summary>
        /// <param name="address">Address</param>
        /// <param name="boardID">BoardID</param>
        /// <returns>GPIBConnectionDeviceInfo</returns>
        public GPIBConnectionDeviceInfo ScanDeviceConnectedThroughGPIB(string address, int boardID)
        {
            // Returns a new, unfilled object without scanning.
            return new GPIBConnectionDeviceInfo();
        }

        /// <summary>
        /// Get parameters. It uses in smulator for model Specififcation pupose.
        /// </summary>
        /// <returns> Simulation paramter.</returns>
        public ProductSimulationParameters GetSimParameters()
        {
            // Null until UpdateDeviceParams has run.
            return this.deviceParams;
        }

        /// <summary>
        /// Update selected model information
        /// </summary>
        /// <param name="modelInfo">Model info</param>
        public void UpdateDeviceParams(DeviceIdentificationInfo modelInfo)
        {
            string model = modelInfo.ModelID;
            // Loads "Simulation/<ProductRangeID>/<ModelID without '/'>.xml" relative to the
            // current directory. For example, range "ABC" and model "ABC123" load
            // "Simulation/ABC/ABC123.xml".
            this.productParams = Product.LoadFromFile(Path.Combine("Simulation", modelInfo.ProductRangeID, model.Replace("/", string.Empty) + ".xml"));
            this.deviceParams = new ProductSimulationParameters();
            // The simulation parameters come from the loaded product, replacing the blank object
            // created on the line before.
            this.deviceParams = productParams.SimulationParameters;
            this.deviceIdentificationInfo = modelInfo;
        }

        /// <summary>
        /// Set the power model in device
        /// </summary>
        /// <param name="modelInfo">Model to be set</param>
        public void SetPowerModel(DeviceIdentificationInfo modelInfo)
        {
        }

        private ReadOperationResult CheckConnectionPerBoadrate(SerialSession serialSession, int baudrate)
        {
            ReadOperationResult readOperationResult = new ReadOperationResult();
            // Returns a default result without using the session or the baud rate.
            return readOperationResult;
        }

        /// <summary>
        /// Makes up to two "*IDN?" queries through the given GPIB session. The first success stores
        /// the reply and stops, and if both attempts throw VisaException the result stays
        /// unsuccessful.
        /// </summary>
        private ReadOperationResult CheckConnectionGPIB(GpibSession gpibSession)
        {
            ReadOperationResult readOperationResult = new ReadOperationResult();

            int MaxRetryCountOnTimedOut = 2;
            for (int i = 1; i <= MaxRetryCountOnTimedOut; i++)
            {
                // Reset at the start of every attempt, so a failed attempt never leaves a success
                // flag behind.
                readOperationResult.IsOperationSuccessful = false;
                try
                {
                    string query = this.ReplaceCommonEscapeSequences("*IDN?\n");
                    string response = gpibSession.Query(query);

                    readOperationResult.IsOperationSuccessful = true;
                    readOperationResult.DeviceValue = response;
                    break;
                }
                catch (VisaException ex)
                {
                    if (i == MaxRetryCountOnTimedOut)
                    {
                        string temp = ex.Message;
                    }

                    continue;
                }
            }

            return readOperationResult;
        }

        private SerialConnectionDeviceInfo ParseToDeviceInfo(string response, string resourceName)
        {
            // Fills the fields only for a six-field reply. Unlike IdentifyDevice, it derives no
            // ModelID or range, and any other field count returns an empty object.
            string[] responseArray = response.Split(',');
            SerialConnectionDeviceInfo deviceIdentificationInfo = new SerialConnectionDeviceInfo();

            if (responseArray.Count() == 6)
            {
                deviceIdentificationInfo.DeviceConnectionString = resourceName;
                deviceIdentificationInfo.Manufacturer = responseArray[0].Replace("\n", string.Empty);
                deviceIdentificationInfo.Model = responseArray[1].Replace("\n", string.Empty);
                deviceIdentificationInfo.SerialNo = responseArray[2].Replace("\n", string.Empty);
                deviceIdentificationInfo.FirmWareRevision = responseArray[4].Replace("\"\n", string.Empty);
            }

            return deviceIdentificationInfo;
        }

        private GPIBConnectionDeviceInfo ParseToGPIBDeviceInfo(string response, string resourceName)
        {
            // Same six-field rule as ParseToDeviceInfo, producing the GPIB result type.
            string[] responseArray = response.Split(',');
            GPIBConnectionDeviceInfo deviceIdentificationInfo = new GPIBConnectionDeviceInfo();

            if (responseArray.Count() == 6)
            {
                deviceIdentificationInfo.DeviceConnectionString = resourceName;
                deviceIdentificationInfo.Manufacturer = responseArray[0].Replace("\n", string.Empty);
                deviceIdentificationInfo.Model = responseArray[1].Replace("\n", string.Empty);
                deviceIdentificationInfo.SerialNo = responseArray[2].Replace("\n", string.Empty);
                deviceIdentificationInfo.FirmWareRevision = responseArray[4].Replace("\"\n", string.Empty);
            }

            return deviceIdentificationInfo;
        }
    }
}

/*
 * Drives a message-based instrument through the NI VISA library over serial, GPIB or TCP/IP. It
 * finds resources, opens a session and identifies the unit from its *IDN? reply, then sends IEEE
 * 488.2/SCPI-style text commands and reads the replies. Connect, or one of the Scan methods, opens
 * the session held in mbSession, and almost every other call works on that one session, so a
 * session must be open first. QueryString and WriteString take a one-slot semaphore and do their
 * I/O through AsyncQueryString/AsyncWriteString, which cap each call at 10 seconds. Device errors
 * read from SYST:ERROR? become DeviceReadException or DeviceWriteException, and six specific VISA
 * error codes are reported as a lost connection.
 */
using DeviceCommunication.Entities;
using DeviceCommunication.Exceptions;
using NationalInstruments.VisaNS;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceCommunication
{
    /// <summary>
    /// Keeps one VISA session per instance in mbSession. connectionStatus is static, so its value
    /// is shared by every instance: a Scan call on one instance sees a connection made by another.
    /// </summary>
    public class NiVisaCommunication : IDeviceCommunication
    {
        /// <summary>
        /// The open session that every I/O method uses; it is null before Connect or a successful
        /// scan. Methods cast it to SerialSession, GpibSession, TcpipSession or TcpipSocket by
        /// interface, so its runtime type decides which branch runs.
        /// </summary>
        private MessageBasedSession mbSession;
        /// <summary>
        /// Set by Connect before ConstructNiVisaResourceName runs, because that method reads this
        /// field to build the resource name.
        /// </summary>
        private ConnectionSettings connectionSettings;
        /// <summary>
        /// Static. IdentifyDevice and ParseToGPIBDeviceInfo set it to Connected; DisConnect and an
        /// empty identification reply set it to NotConnected. The Scan methods read it to decide
        /// whether to disconnect first.
        /// </summary>
        private static DeviceConnectionStatus connectionStatus;
        /// <summary>
        /// Read only by QueryDevice; when it is false, the TCP/IP branch there does no I/O and
        /// returns an empty string.
        /// </summary>
        private bool isSocketConnection;
        /// <summary>
        /// Seven baud rates in ascending order, from 9600 to 460800, filled by the constructor.
        /// </summary>
        private List<int> BaudRates;
        private Product productParams;
        /// <summary>
        /// Filled by UpdateDeviceParams; GetSimParameters returns this field, which stays null
        /// until then.
        /// </summary>
        private ProductSimulationParameters deviceParams;
        private DeviceIdentificationInfo deviceIdentificationInfo;
        /// <summary>
        /// Interface name taken from the open session: null until identification or a scan
        /// succeeds, and "None" after DisConnect.
        /// </summary>
        private string hardWareInterfaceName;
        /// <summary>
        /// Set by ConstructNiVisaResourceName; USB is stored as Serial.
        /// </summary>
        private CommunicationProtocol communicationProtocol;
        /// <summary>
        /// Set only by UpdateStatus from the disp:led? reply. It starts false, and IdentifyDevice
        /// refuses the unit while it is false.
        /// </summary>
        private bool leaderUNit;

        /// <summary>
        /// Sets the default timeouts, the semaphore and the rate list; no session is opened here.
        /// </summary>
        public NiVisaCommunication()
        {
            // timeOut is the value that QueryString's finally block, Connect and the scan paths
            // write back to the session after an exchange.
            timeOut = 2500; //2.5 sec
            // oldTimeOut is what WriteString restores after each command; error-checked writes
            // overwrite it with the session's timeout at that moment.
            oldTimeOut = 5000; //5 sec
            // One slot, so only one QueryString or WriteString runs at a time. SemaphoreSlim is
            // not reentrant, so code that holds the slot must use the Async helpers and never call
            // either method again.
            _readwriteSemaphore = new SemaphoreSlim(1, 1);
            this.ConnectionToken = new GenericClass<MessageBasedSession>();
            BaudRates = new List<int>();
            BaudRates.Add(9600);
            BaudRates.Add(19200);
            BaudRates.Add(38400);
            BaudRates.Add(57600);
            BaudRates.Add(115200);
            BaudRates.Add(230400);
            BaudRates.Add(460800);
        }

        /// <summary>
        ///  The current communication session between the PC and the powersource
        /// </summary>
        public MessageBasedSession ConnectionToken { get; private set; }
        /// <summary>
        /// Milliseconds, like every Timeout value in this class.
        /// </summary>
        private int timeOut;
        private int oldTimeOut;
        private readonly SemaphoreSlim _readwriteSemaphore;

        /// <summary>
        /// Always returns 0; parsing the literal "0" gives the same value in every culture.
        /// </summary>
        public double MaxCurrentDeratingPercentage
        {
            get
            {
                return double.Parse("0");
            }
        }

        /// <summary>
        /// Gets he current connection status of the PC with the power source
        /// </summary>
        public DeviceConnectionStatus ConnectionStatus
        {
            // Reads the static field, so it reports the last status set by any instance.
            get
            {
                return connectionStatus;
            }
        }

        /// <summary>
        /// Disconnects the existing connectio n
        /// </summary>
        public void DisConnect()
        {
            // Terminate and Dispose run before the field and the status are reset. An exception
            // from either is swallowed, and in that case the reset steps after it do not run.
            try
            {

                // With no session, the call still resets the status and the interface name, so a
                // second call only repeats the reset.
                if (mbSession != null)
                {
                    mbSession.Terminate();
                    mbSession.Dispose();
                }
                mbSession = null;
                connectionStatus = DeviceConnectionStatus.NotConnected;
                hardWareInterfaceName = "None";
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        ///  Query the device over the current connection token. THis is a blocking call.
        /// </summary>
        /// <param name="dataToRead">Command to send the IEEE488 device that expect a response</param>
        /// <returns>Byte array returned from the device in response to the query</returns>

        public byte[] QueryByteArray(byte[] dataToRead)
        {
            // Sends and reads in one VISA call using the session's own timeout, without the 10 s
            // cap, the flush or the semaphore that QueryString uses.
            return mbSession.Query(dataToRead);
        }

        /// <summary>
        ///  Query the device over the current connection token. THis is a blocking call.
        /// </summary>
        /// <param name="dataToRead">Command to send the IEEE488 device that expect a response</param>
        /// <returns>string returned from the device in response to the query</returns>
        public string AsyncQueryString(string dataToRead)
        {
            // The blocking Query runs on a pool thread, so the caller can stop waiting after 10
            // seconds whatever the session timeout is.
            Task<string> queryTask = Task.Run(() =>
            {
                return mbSession.Query(dataToRead);
            });

            // WhenAny completes with whichever task finishes first, and blocking on its Result
            // waits at most 10000 ms. If the delay wins, a TimeoutException is raised and the
            // query task is left running.
            if ((Task.WhenAny(queryTask, Task.Delay(10000)).Result) != queryTask)
            {

                throw new TimeoutException("VISA Query function timed out - custom timeout function");
            }
            // A faulted task wraps its exception in an AggregateException. Rethrowing the
            // InnerException lets callers catch VisaException directly, as QueryString does.
            if (queryTask.Exception != null)
            {
                throw queryTask.Exception.InnerException;
            }
            // The task has already finished at this point, so Result does not block.
            return queryTask.Result;
        }

        /// <summary>
        /// Write counterpart of AsyncQueryString, with the same 10 s cap and exception unwrapping;
        /// it returns nothing on success.
        /// </summary>
        public void AsyncWriteString(string dataToWrite)
        {
            Task writeTask = Task.Run(() =>
            {
                mbSession.Write(dataToWrite);
            });

            if ((Task.WhenAny(writeTask, Task.Delay(10000)).Result) != writeTask)
            {
                throw new TimeoutException("VISA Write function timed out - custom timeout function");
            }
            if (writeTask.Exception != null)
            {
                throw writeTask.Exception.InnerException;
            }

        }

        /// <summary>
        ///  Query the device over the current connection token. THis is a blocking call.
        /// </summary>
        /// <param name="dataToRead">Command to send the IEEE488 device that expect a response</param>
        /// <returns>string returned from the device in response to the query</returns>
        public string QueryString(string dataToRead, bool errorCheck = false)
        {
            // Taken before anything else and released in finally, so every exit path frees the
            // slot, including throws.
            _readwriteSemaphore.Wait();
            // At most two passes. Only the VISA error handled further down continues to a second
            // pass; every other outcome leaves the loop on the first.
            double maxRetryCount = 2;
            string returnMessage = string.Empty;

            try
            {
                for (int retryCounter = 1; retryCounter <= maxRetryCount; retryCounter++)
                {
                    try
                    {
                        // A line feed is appended when missing, so "MEAS:VOLT?" is sent as
                        // "MEAS:VOLT?" followed by a line feed and the device sees a terminated
                        // command.
                        dataToRead = dataToRead.EndsWith("\n") ? dataToRead : dataToRead + "\n";
                        // Stale bytes from an earlier exchange are discarded first, so the reply
                        // read next belongs to this query.
                        FlushBuffers();
                        returnMessage = AsyncQueryString(dataToRead);


                        // GPIB replies count as complete at a carriage return; every other
                        // interface ends at a line feed.
                        string endChar = "\n";
                        if (mbSession is GpibSession)
                        {
                            endChar = "\r";
                        }

                        // If the first read stopped before the terminator, further ReadString
                        // calls are appended until it appears. These reads use the plain session
                        // timeout, not the 10 s cap.
                        while (!returnMessage.EndsWith(endChar))
                        {
                            returnMessage = returnMessage + mbSession.ReadString();
                        }

                        // With errorCheck, the error queue is read once after the reply. Any entry
                        // that does not contain "no error" (case-insensitive) becomes a
                        // DeviceReadException carrying that entry.
                        if (errorCheck)
                        {
                            string readErrorQueue = string.Empty;

                            {
                                string errorCondition = string.Empty;
                                readErrorQueue = AsyncQueryString("SYST:ERROR?\n");
                                if (readErrorQueue.ToLowerInvariant().Contains("no error") == false)
                                {
                                    returnMessage = readErrorQueue;
                                    throw new DeviceReadException { Message = readErrorQueue, ErrorCode = readErrorQueue };
                                }
                            }
                        }
                        // A complete reply ends the retry loop.
                        break;
                    }
                    catch (NationalInstruments.VisaNS.VisaException vEx)
                    {
                        // These six VISA codes are treated as a lost link and end the call at
                        // once, with no retry.
                        if ((int)vEx.ErrorCode == -1073807360 || (int)vEx.ErrorCode == -1073807194 || (int)vEx.ErrorCode == -1073807304 || (int)vEx.ErrorCode == -1073807298 || (int)vEx.ErrorCode == -1073807193 || (int)vEx.ErrorCode == -1073807192)
                        {
                            throw new DeviceCommunicationException { Message = "Connection Lost" };
                        }
                        else if ((int)vEx.ErrorCode == -1073807298)
                        {
                            throw new DeviceCommunicationException { Message = "Communication Channel not ready" };
                        }
                        else if((int)vEx.ErrorCode == -1073807339)
                        {
                            // For this code alone, the error queue is checked. A device error is
                            // raised as DeviceReadException. Otherwise the thread waits 100 ms and
                            // the loop retries, and on the last pass the original VisaException is
                            // rethrown.
                            try
                            {
                                string errorCondition = string.Empty;
                                string readErrorQueue = string.Empty;
                                readErrorQueue = AsyncQueryString("SYST:ERROR?\n");
                                if (readErrorQueue.ToLowerInvariant().Contains("no error") == false)
                                {
                                    returnMessage = readErrorQueue;
                                    throw new DeviceReadException { Message = readErrorQueue, ErrorCode = readErrorQueue };
                                }

                                Thread.Sleep(100);

                                if (retryCounter == maxRetryCount)
                                {
                                    throw;
                                }
                            }
                            catch
                            {
                                throw;
                            }
                            continue;
                        }
                        // Any other VISA code becomes a DeviceReadException holding the code's
                        // text.
                        throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = vEx.ErrorCode.ToString() };

                    }
                    catch (DeviceReadException readEx)
                    {
                        // Rebuilds the exception with the same message and code. A
                        // DeviceReadException raised inside the VISA catch clause above skips this
                        // handler and goes straight to the outer one.
                        throw new DeviceReadException { Message = readEx.Message, ErrorCode = readEx.ErrorCode.ToString() };
                    }
                    catch (System.Exception)
                    {
                        // Anything else, including the TimeoutException from AsyncQueryString, is
                        // reported as a generic read failure.
                        throw new DeviceReadException { Message = "Read Operation failed" };
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {

                _readwriteSemaphore.Release();
                // The timeout is forced back to timeOut (2500 ms by default) after every query. A
                // value set through SetConnectionTimeout or by WriteString therefore lasts only
                // until the next QueryString.
                if (mbSession != null)
                {
                    ((Session)mbSession).Timeout = timeOut;
                }
            }
            // The reply keeps its terminator; callers such as OperationCompleted trim it
            // themselves.
            return returnMessage;
        }

        /// <summary>
        /// This flushes the buffers for TcpIp and Serial interfaces to ensure correct reply has been received.
        /// </summary>
        private void FlushBuffers()
        {
            // Only TCP/IP and serial sessions are flushed; GPIB sessions are left as they are.
            // Both the input and output buffers are flushed, with the flag set to true.
            if (((Session)mbSession).HardwareInterfaceType == HardwareInterfaceType.Tcpip)
            {
                // An INSTR resource opens as a TcpipSession and a SOCKET resource as a
                // TcpipSocket; any Tcpip session that is not the former is cast to the latter.
                if (mbSession is TcpipSession)
                {
                    ((TcpipSession)mbSession).Flush(BufferTypes.InBuffer, true);
                    ((TcpipSession)mbSession).Flush(BufferTypes.OutBuffer, true);
                }
                else
                {
                    ((TcpipSocket)mbSession).Flush(BufferTypes.InBuffer, true);
                    ((TcpipSocket)mbSession).Flush(BufferTypes.OutBuffer, true);
                }
            }
            else if (((Session)mbSession).HardwareInterfaceType == HardwareInterfaceType.Serial)
            {
                ((SerialSession)mbSession).Flush(BufferTypes.InBuffer, true);
                ((SerialSession)mbSession).Flush(BufferTypes.OutBuffer, true);
            }
        }

        /// <summary>
        /// Waits for operation to complete
        /// </summary>
        public void WaitForOperationCompletion()
        {
            // Polls *OPC? at most 101 times with 100 ms pauses. It gives up after roughly 10 s
            // plus query time and returns without saying whether the device finished.
            int counter = 0;
            Thread.Sleep(10);
            while (!OperationCompleted())
            {
                // counter counts the sleeps; once it reaches 100, the next failed poll breaks out.
                if (counter >= 100)
                {
                    break;
                }
                Thread.Sleep(100);
                counter++;
            }
        }

        /// <summary>
        ///  Query the device over the current connection token. THis is a blocking call.
        /// </summary>
        /// <param name="dataToRead">Command to send the IEEE488 device that expect a response</param>
        /// <param name="countToRead">Number of bytes to read</param>
        /// <returns>byte array returned from the device in response to the query</returns>
        public byte[] QueryByteArray(byte[] dataToRead, int countToRead)
        {
            // Reads exactly countToRead bytes, then asks SYST:ERROR?. An entry whose text before
            // the first comma is not "0" raises DeviceReadException: "-100,..." fails and "0,..."
            // passes.
            try
            {
                byte[] returnMessage = mbSession.Query(dataToRead, countToRead);
                string readErrorQueue = AsyncQueryString("SYST:ERROR?\n");

                if (String.IsNullOrEmpty(readErrorQueue) == false && readErrorQueue.Split(',')[0] != "0")
                {
                    throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = readErrorQueue };
                }

                return returnMessage;
            }
            catch (NationalInstruments.VisaNS.VisaException visaEx)
            {
                throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = visaEx.ErrorCode.ToString() };
            }
        }

        /// <summary>
        ///  Query the device over the current connection token. THis is a blocking call.
        /// </summary>
        /// <param name="dataToRead">Command to send the IEEE488 device that expect a response</param>
        /// <param name="countToRead">Number of bytes to read</param>
        /// <returns>string returned from the device in response to the query</returns>
        public string QueryString(string dataToRead, int countToRead, bool errorCheck = false)
        {
            // Same sequence as the byte overload, with no semaphore and no FlushBuffers; the error
            // queue is read on every call, whatever errorCheck is.
            try
            {
                string returnMessage = mbSession.Query(dataToRead, countToRead);
                string readErrorQueue = AsyncQueryString("SYST:ERROR?\n");

                if (String.IsNullOrEmpty(readErrorQueue) == false && readErrorQueue.Split(',')[0] != "0")
                {
                    throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = readErrorQueue };
                }

                return returnMessage;
            }
            catch (NationalInstruments.VisaNS.VisaException visaEx)
            {
                // The same six connection-lost codes as in QueryString.
                if ((int)visaEx.ErrorCode == -1073807360 || (int)visaEx.ErrorCode == -1073807194 || (int)visaEx.ErrorCode == -1073807304 || (int)visaEx.ErrorCode == -1073807298 || (int)visaEx.ErrorCode == -1073807193 || (int)visaEx.ErrorCode == -1073807192)
                {
                    throw new DeviceCommunicationException { Message = "Connection Lost" };
                }
                throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = visaEx.ErrorCode.ToString() };
            }
            catch (System.Exception)
            {
                // A DeviceReadException raised above for a device error is also caught here and
                // replaced by one with only the generic message, so the error-queue text is
                // dropped.
                throw new DeviceReadException { Message = "Read Operation failed" };
            }
        }

        /// <summary>
        /// Reads the data byte stream from the device
        /// </summary>
        /// <returns>byte array returned from the device</returns>
        public byte[] ReadByteArray()
        {
            // Passes straight through to VISA; exceptions are not translated.
            return mbSession.ReadByteArray();
        }

        /// <summary>
        /// Reads the data byte stream from the device
        /// </summary>
        /// <param name="countToRead">Number of bytes to read  returned from the device</param>
        /// <returns>byte array returned from the device</returns>
        public byte[] ReadByteArray(int countToRead)
        {
            // Reads up to countToRead bytes through VISA; exceptions are not translated.
            return mbSession.ReadByteArray(countToRead);
        }

        /// <summary>
        /// Reads the data byte stream from the device
        /// </summary>
        /// <returns>string returned from the device</returns>
        public string ReadString()
        {
            string readMessage = string.Empty;
            try
            {
                // A single VISA read, with no loop that waits for a terminator.
                readMessage = mbSession.ReadString();
            }
            catch (NationalInstruments.VisaNS.VisaException visaEx)
            {
                // The six connection-lost codes become DeviceCommunicationException, other VISA
                // codes a DeviceReadException with the code text, and any other failure a generic
                // DeviceReadException.
                if ((int)visaEx.ErrorCode == -1073807360 || (int)visaEx.ErrorCode == -1073807194 || (int)visaEx.ErrorCode == -1073807304 || (int)visaEx.ErrorCode == -1073807298 || (int)visaEx.ErrorCode == -1073807193 || (int)visaEx.ErrorCode == -1073807192)
                {
                    throw new DeviceCommunicationException { Message = "Connection Lost" };
                }
                throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = visaEx.ErrorCode.ToString() };
            }
            catch (System.Exception)
            {
                throw new DeviceReadException { Message = "Read Operation failed" };
            }
            return readMessage;
        }

        /// <summary>
        /// Reads the data byte stream from the device
        /// </summary>
        /// <param name="countToRead">Number of bytes to read  returned from the device</param>
        /// <returns>string returned from the device</returns>
        public string ReadString(int countToRead)
        {
            string readMessage = string.Empty;
            try
            {
                // Same translation as the parameterless ReadString, with the read limited to
                // countToRead.
                readMessage = mbSession.ReadString(countToRead);
            }
            catch (NationalInstruments.VisaNS.VisaException visaEx)
            {
                if ((int)visaEx.ErrorCode == -1073807360 || (int)visaEx.ErrorCode == -1073807194 || (int)visaEx.ErrorCode == -1073807304 || (int)visaEx.ErrorCode == -1073807298 || (int)visaEx.ErrorCode == -1073807193 || (int)visaEx.ErrorCode == -1073807192)
                {
                    throw new DeviceCommunicationException { Message = "Connection Lost" };
                }
                throw new DeviceReadException { Message = "Read Operation failed", ErrorCode = visaEx.ErrorCode.ToString() };
            }
            catch (System.Exception)
            {
                throw new DeviceReadException { Message = "Read Operation failed" };
            }
            return readMessage;
        }

        /// <summary>
        ///  Writes the byte stream data to the connected device
        /// </summary>
        /// <param name="data">byte array which needs to be sent to device</param>
        public void WriteByteArray(byte[] data)
        {
            try
            {
                // Raw bytes are written as given: no terminator is added, no semaphore is taken
                // and there is no 10 s cap.
                mbSession.Write(data);
            }
            catch (NationalInstruments.VisaNS.VisaException visaEx)
            {
                // Same translation rules as ReadString, but producing DeviceWriteException for
                // non-connection errors.
                if ((int)visaEx.ErrorCode == -1073807360 || (int)visaEx.ErrorCode == -1073807194 || (int)visaEx.ErrorCode == -1073807304 || (int)visaEx.ErrorCode == -1073807298 || (int)visaEx.ErrorCode == -1073807193 || (int)visaEx.ErrorCode == -1073807192)
                {
                    throw new DeviceCommunicationException { Message = "Connection Lost" };
                }
                throw new DeviceWriteException { Message = "Write Operation failed", ErrorCode = visaEx.ErrorCode.ToString() };
            }
            catch (System.Exception)
            {
                throw new DeviceWriteException { Message = "Write Operation failed" };
            }
        }

        /// <summary>
        /// Writes the string data to the connected device
        /// </summary>
        /// <param name="data">string which needs to be sent to device</param>
        public void WriteString(string data, bool errorCheck = false)
        {
            // Held for the whole command sequence, so another QueryString or WriteString waits
            // until every part has been sent and checked.
            _readwriteSemaphore.Wait();
            string readErrorQueue = string.Empty;
            string errorCondition = string.Empty;
            string returnMessage = string.Empty;
            try
            {
                // Semicolon-separated commands are sent one by one. ":VOLT 5;:CURR 1" goes out as
                // "VOLT 5" and then "CURR 1", each with the leading colon trimmed and a line feed
                // added. Empty pieces, such as the one after a trailing ';', are skipped.
                string[] commandSequence = data.Split(';');

                for (int count = 0; count < commandSequence.Count(); count++)
                {
                    string command = commandSequence[count];

                    command = commandSequence[count].TrimStart(':');
                    if (!string.IsNullOrEmpty(command))
                    {
                        command = command.EndsWith("\n") ? command : command + "\n";
                        AsyncWriteString(command);
                        
                        // Commands containing "load" get an extra 100 ms on top of the 100 ms
                        // pause that every command gets.
                        if (command.ToLowerInvariant().Contains("load"))
                        {
                            Thread.Sleep(100);
                        }

                        Thread.Sleep(100);

                        // A command containing both "sas" and "load" raises the timeout to 50000
                        // ms. The restore at the end of this iteration then writes oldTimeOut,
                        // which holds 50000 only if the error check below saved it.
                        if (command.ToLowerInvariant().Contains("sas") && command.ToLowerInvariant().Contains("load"))
                        {
                            mbSession.Timeout = 50000;
                        }

                        if (errorCheck)
                        {
                            // The current timeout is saved, then 5000 ms is used for the error
                            // query.
                            oldTimeOut = mbSession.Timeout;
                            mbSession.Timeout = 5000;
                            returnMessage = AsyncQueryString("SYST:ERR?\n");

                            // When the first reply is an error, the queue is read again every 100
                            // ms until an entry contains "no error", so the queue is empty before
                            // the exception. The loop has no count limit.
                            if (returnMessage.ToLowerInvariant().Contains("no error") == false)
                            {
                                bool foundNowError = false;
                                do
                                {
                                    readErrorQueue = AsyncQueryString("SYST:ERR?\n");
                                    if (readErrorQueue.ToLowerInvariant().Contains("no error"))
                                    {
                                        foundNowError = true;
                                    }
                                    Thread.Sleep(100);
                                } while (foundNowError == false);

                            }

                            // The first reply is thrown unless it contains "no error" or "too much
                            // data", is empty, or has "0" before its first comma. "-200,Execution
                            // error" is raised as the message.
                            if (returnMessage.ToLowerInvariant().Contains("no error") == false && returnMessage.ToLowerInvariant().Contains("too much data") == false && String.IsNullOrEmpty(returnMessage) == false && returnMessage.Split(',')[0] != "0")
                            {
                                throw new DeviceWriteException { Message = returnMessage };
                            }
                        }
                       
                        // The timeout is restored after each command, not once at the end.
                        mbSession.Timeout = oldTimeOut;
                    }
                }

            }
            catch (NationalInstruments.VisaNS.VisaException visaEx)
            {
                // Restores the saved timeout before translating the VISA error.
                mbSession.Timeout = oldTimeOut;
                if ((int)visaEx.ErrorCode == -1073807360 || (int)visaEx.ErrorCode == -1073807194 || (int)visaEx.ErrorCode == -1073807304 || (int)visaEx.ErrorCode == -1073807298 || (int)visaEx.ErrorCode == -1073807193 || (int)visaEx.ErrorCode == -1073807192)
                {
                    throw new DeviceCommunicationException { Message = "Connection Lost" };
                }
                throw new DeviceWriteException { Message = "Write Operation failed", ErrorCode = visaEx.ErrorCode.ToString() };
            }
            catch (DeviceWriteException wrEx)
            {
                // The device's error text is raised again without line feeds.
                throw new DeviceWriteException { Message = wrEx.Message.Replace("\n", "") };
            }
            catch (System.Exception)
            {
                // This includes a TimeoutException from AsyncWriteString or AsyncQueryString.
                throw new DeviceWriteException { Message = "Write Operation failed" };
            }
            finally
            {
                _readwriteSemaphore.Release();
            }
        }


        /// <summary>
        /// Clears the Error queue
        /// </summary>
        private void ClearErrorQueue()
        {
            // Reads SYST:ERROR? until an entry contains "no error" or comes back empty. There is
            // no count limit, and any exception from AsyncQueryString ends the loop.
            string errorCondition = string.Empty;
            string readErrorQueue = string.Empty;
            bool mayBeHasErrors = true;
            while (mayBeHasErrors)
            {
                readErrorQueue = AsyncQueryString("SYST:ERROR?\n");
                if (readErrorQueue.ToLowerInvariant().Contains("no error") ||
                    String.IsNullOrEmpty(readErrorQueue))
                {
                    mayBeHasErrors = false;
                }
            }
        }

        private string ErrorStatus()
        {
            bool isErrorQueueReadFinished = false;
            string errorStatus = string.Empty;
            do
            {

                try
                {
                    string readErrorQueue = QueryDevice("SYST:ERROR?\n");
                    if (!string.IsNullOrEmpty(readErrorQueue))
                    {
                        errorStatus += readErrorQueue;
                    }
                    else
                        isErrorQueueReadFinished = true;

                }
                catch (VisaException vEx)
                {
                    if ((int)vEx.ErrorCode == -1073807339)
                    {
                        string readErrorQueue = QueryDevice("SYST:ERROR?\n");
                        if (!string.IsNullOrEmpty(readErrorQueue))
                        {
                            errorStatus += readErrorQueue;
                        }
                        else
                            isErrorQueueReadFinished = true;
                    }
                }


            } while (isErrorQueueReadFinished);

            return errorStatus;
        }

        /// <summary>
        /// Method that queries if the device has completed its current operation
        /// </summary>
        /// <returns>True if device has completed its operation</returns>
        private bool OperationCompleted()
        {
            bool retVal = false;
            // Goes through QueryString, so it takes the semaphore and flushes first; it must not
            // be called while WriteString holds the slot.
            string readString = QueryString("*OPC?\n", false);

            readString = readString.TrimEnd('\n');
            // Only "1" or "+1" left after the trailing line feed is removed counts as complete: a
            // "1" reply gives true and a "0" reply false.
            if (readString == "1" || readString=="+1")
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        ///  Gets all the devices connected to the PC. This function lists all the connected devices
        ///  irrespective of their IEEE standard
        /// </summary>
        /// <returns>List of DeviceIdentificationInfo containing identifiation of all devices connected to the host</returns>
        public List<DeviceIdentificationInfo> GetConnectedDevices()
        {
            // "?*" matches every resource the local VISA resource manager knows, whatever its
            // interface.
            string[] resources = ResourceManager.GetLocalManager().FindResources("?*");
            MessageBasedSession deviceSession = null;
            List<DeviceIdentificationInfo> connectedDeviceList = new List<DeviceIdentificationInfo>();


            try
            {
                foreach (string resource in resources)
                {
                    try
                    {
                        // Each resource gets its own temporary session, separate from mbSession,
                        // which the finally below disposes even when the query fails.
                        deviceSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(resource);
                        string modifiedCommand = ReplaceCommonEscapeSequences("*IDN?\n");
                        string[] deviceInfo = deviceSession.Query(modifiedCommand).Split(',');
                        DeviceIdentificationInfo deviceIdentificationInfo = new DeviceIdentificationInfo();
                        // Only replies with exactly three comma-separated fields are added; any
                        // other reply is ignored without error.
                        if (deviceInfo.Count() == 3)
                        {
                            deviceIdentificationInfo.DeviceConnectionString = resource;
                            deviceIdentificationInfo.Manufacturer = deviceInfo[0];
                            deviceIdentificationInfo.Model = deviceInfo[1];
                            deviceIdentificationInfo.FirmWareRevision = deviceInfo[2];
                            connectedDeviceList.Add(deviceIdentificationInfo);
                        }
                    }
                    catch (VisaException)
                    { }
                    finally
                    {
                        // A VisaException from one resource only skips that resource and the loop
                        // moves on.
                        if (deviceSession != null)
                        {
                            deviceSession.Dispose();
                            deviceSession = null;
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Any other exception, such as a cast failure for a resource that is not
                // message-based, ends the scan; the devices gathered so far are still returned.
                string message = ex.Message;
            }
            finally
            {
                // This disposes any session still held in the variable.
                if (deviceSession != null)
                {
                    deviceSession.Dispose();
                }
            }

            return connectedDeviceList;
        }

        /// <summary>
        ///  Connects to the device over the connectionSettings specified. Must call the GetConnectedDevices method to get the
        ///  available devices and obtain the conectionSettings
        /// </summary>
        /// <param name="connectionSettings">ConnectionSettings specifies the type of connection, such as serial, Ethernet, and GPIB to connection to the device,
        /// This function obtains the connection settings from the list of devices returned by the call to GetConnectedDevices method </param>
        /// <returns>Device Identification information after successful connection to the powersource,
        ///  throws exception for invalid connection parameters</returns>
        public DeviceIdentificationInfo Connect(ConnectionSettings connectionSettings)
        {
            // Returned as is, with empty fields, when the settings are null, when identification
            // fails with a non-VISA exception, or when the protocol matches no branch.
            DeviceIdentificationInfo deviceIdentificationInfo = new DeviceIdentificationInfo();
            try
            {
                if (connectionSettings != null)
                {
                    if (!ValidateConnectionParameters())
                    {
                        throw new InvalidConnectionParameterException();
                    }

                    // Stored before the resource name is built, because
                    // ConstructNiVisaResourceName reads this field.
                    this.connectionSettings = connectionSettings;
                    string resourceName = string.Empty;
                    if (connectionSettings.CommunicationProtocol == CommunicationProtocol.Serial || connectionSettings.CommunicationProtocol == CommunicationProtocol.USB)
                    {
                        // Serial and USB both open an ASRL resource. The baud rate comes from the
                        // settings cast to SerialConnectionSettings, so settings of another type
                        // fail the cast and land in the general catch.
                        resourceName = ConstructNiVisaResourceName(true);
                        mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(resourceName);
                        ((SerialSession)mbSession).BaudRate = ((SerialConnectionSettings)connectionSettings).BaudRate;
                        ((SerialSession)mbSession).DefaultBufferSize = 16393;

                        // IdentifyDevice queries through QueryString, which needs mbSession
                        // already assigned; timeOut is written to the session again after it
                        // returns.
                        IdentifyDevice(deviceIdentificationInfo, resourceName);
                        ((SerialSession)mbSession).Timeout = timeOut;
                    }
                    else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.IEEE488 || connectionSettings.CommunicationProtocol == CommunicationProtocol.AgilentGPIB)
                    {
                        resourceName = ConstructNiVisaResourceName(true);
                        mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(resourceName);
                        ((GpibSession)mbSession).DefaultBufferSize = 16393;
                        IdentifyDevice(deviceIdentificationInfo, resourceName);
                        ((GpibSession)mbSession).Timeout = timeOut;
                    }
                    else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.TcpIp)
                    {
                        // TCP/IP first tries the raw SOCKET resource on the configured port. If
                        // that yields no model, an INSTR resource on inst0 is opened and
                        // identified instead.
                        resourceName = ConstructNiVisaResourceName(true);
                        mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(resourceName);
                        // Each initializer acts only when the resource name contains its own
                        // keyword.
                        InitializeSocketSession();
                        IdentifyDevice(deviceIdentificationInfo, resourceName);
                        if (string.IsNullOrEmpty(deviceIdentificationInfo.Model))
                        {
                            resourceName = ConstructNiVisaResourceName(false);
                            mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(resourceName);
                            InitializeINSTRSession();
                            IdentifyDevice(deviceIdentificationInfo, resourceName);
                        }
                    }

                }
            }
            catch (VisaException)
            {
                // On any VISA error, the session is disposed and the failure is reported as
                // DeviceConnectionException.
                if (mbSession != null)
                {
                    mbSession.Dispose();
                }
                throw new DeviceConnectionException { Message = "Connection Lost" };
            }
            catch (System.Exception)
            {
                // Other failures dispose the session and return the partly filled identification
                // instead of throwing. These include the follower-unit refusal and parse errors
                // from IdentifyDevice.
                if (mbSession != null)
                {
                    mbSession.Dispose();
                }
            }
            return deviceIdentificationInfo;
        }

        /// <summary>
        /// Identifies the device with the connection parameters constructed
        /// </summary>
        /// <param name="deviceIdentificationInfo">deviceIdentificationInfo</param>
        private void IdentifyDevice(DeviceIdentificationInfo deviceIdentificationInfo, string resourceName)
        {
            // With the limit at 1 there is a single attempt; the continue and the retry checks
            // below only matter if the limit is raised.
            int maxNumberOfRetries = 1;
            for (int retry = 1; retry <= maxNumberOfRetries; retry++)
            {
                try
                {



                    // The disp:led? reply goes to UpdateStatus, which sets leaderUNit before
                    // anything else is accepted.
                    string modifiedCommand = ReplaceCommonEscapeSequences("disp:led?\n");
                    // There is a 200 ms pause before and after each identification query.
                    Thread.Sleep(200);            
                    string s = QueryString(modifiedCommand);
                    Thread.Sleep(200);
                    if (!string.IsNullOrEmpty(s))
                    { 
                        UpdateStatus(s.Replace("\n", string.Empty));
                    }
                    // A unit whose status leaves leaderUNit false is refused with a plain
                    // Exception. Connect's general catch turns that into a disposed session and an
                    // empty result.
                    if(!leaderUNit)
                    {
                        throw new System.Exception("Unable to Connect Follower unit");
                    }
                    // ConnectionToken is published only after the leader check passes.
                    ConnectionToken = mbSession;
                    modifiedCommand = ReplaceCommonEscapeSequences("*IDN?\n");
                    Thread.Sleep(200);
                    string response = QueryString(modifiedCommand);
                    Thread.Sleep(200);

                    // An empty *IDN? reply sets the status to NotConnected and raises
                    // DeviceConnectionException on the last attempt.
                    if (string.IsNullOrEmpty(response))
                    {
                        if (retry == maxNumberOfRetries)
                        {
                            connectionStatus = DeviceConnectionStatus.NotConnected;
                            throw new DeviceConnectionException { Message = "Connection Lost" };
                        }
                        continue;
                    }
                    string[] deviceInfo = response.Split(',');
                    // Six comma-separated fields are expected, seven for a GPIB session. A reply
                    // of any other length leaves the info empty and the status unchanged.
                    int ResponseCount = 6; //Query id response count is 6 from powersources
                    if (mbSession is GpibSession)
                    {
                        ResponseCount = 7; //Query id response count is 7 for Hp6573A (Agilent old powersource)
                    }
                    if (deviceInfo.Count() == ResponseCount)
                    {
                        deviceIdentificationInfo.DeviceConnectionString = resourceName;
                        deviceIdentificationInfo.Manufacturer = deviceInfo[0].Replace("\n", string.Empty);
                        // The model field is split at '-' to form ModelID. "AB-012" gives "AB" and
                        // 12, so ModelID is "AB12" and ProductRangeID, with every non-letter
                        // removed, is "AB". A model without '-', or with a non-numeric second
                        // part, throws here.
                        string[] specialChars = deviceInfo[1].Split('-');

                        deviceIdentificationInfo.Model = deviceInfo[1].Replace("\n", string.Empty);
                        deviceIdentificationInfo.Model = deviceIdentificationInfo.Model.Trim();
                        deviceIdentificationInfo.ModelID = (specialChars[0] + int.Parse(specialChars[1]).ToString()).Replace("\n", string.Empty);
                        deviceIdentificationInfo.SerialNo = deviceInfo[2].Replace("\n", string.Empty);
                        // Index 4 is stored as FirmWareRevision and index 3 as
                        // CommunicationController. The Replace removes only a quote immediately
                        // followed by a line feed.
                        deviceIdentificationInfo.FirmWareRevision = deviceInfo[4].Replace("\"\n", string.Empty);
                        deviceIdentificationInfo.CommunicationController = deviceInfo[3].Replace("\"\n", string.Empty);
                        deviceIdentificationInfo.ProductRangeID = System.Text.RegularExpressions.Regex.Replace(deviceIdentificationInfo.ModelID, "[^A-Z]+", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        // On this path the status becomes Connected only after the full parse.
                        connectionStatus = DeviceConnectionStatus.Connected;
                        hardWareInterfaceName = mbSession.HardwareInterfaceName;
                        deviceIdentificationInfo.ChassisAddress = 1;
                        break;
                    }


                }
                catch(VisaException)
                {   
                    // VISA errors and DeviceCommunicationException are rethrown on the last
                    // attempt; other exceptions, such as parse failures, propagate at once.
                    if (retry == maxNumberOfRetries)
                    {
                        throw;
                    }
                }
                catch (DeviceCommunicationException)
                {
                    if(retry == maxNumberOfRetries)
                    {
                        throw;
                    }
                }
                
            }
            
        }

        
        public void UpdateStatus(string response)
        {
            // Accepts the word as "#H<hex>", "0x<hex>" or bare hex, so "#H3000" and "0x3000" both
            // give "3000". With "#H", the text after the first 'H' is taken.
            string bitStr = "";
            if (response.Contains("#H"))
                bitStr = response.Substring(response.IndexOf("H") + 1);
            else if (response.Contains("0x"))
                bitStr = response.Replace("0x", "");
            else
                bitStr = response;
            ulong s;
            // HexNumber does not accept a "0x" prefix, which is why the prefix is removed above.
            // An unparsable word returns early and leaves leaderUNit unchanged.
            var flag = ulong.TryParse(bitStr, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out s);
            if (!flag)
                return;

            // The bits are tested in order and the first match wins. 0x5000 has 0x1000 set, so
            // leaderUNit becomes true even though 0x4000 is also set. A word with none of the
            // three bits keeps the previous value.
            if ((s & 0x1000ul) != 0ul) // Remote local is remote.
                leaderUNit = true;
            else if ((s & 0x2000ul) != 0) // Leader Unit Ok            
                leaderUNit = true;
            else if ((s & 0x4000ul) != 0ul) // Leader error
            {
                leaderUNit = false;    
            }
            
            
        }

        private void InitializeSocketSession()
        {
            // Socket options are applied only to "SOCKET" resources. The 3000 ms timeout set here
            // is replaced by timeOut at the end of the first QueryString.
            if (mbSession.ResourceName.Contains("SOCKET"))
            {
                ((TcpipSocket)mbSession).SetAttributeBoolean(AttributeType.SuppressEndEn, false);
                ((TcpipSocket)mbSession).DefaultBufferSize = 16393;
                ((TcpipSocket)mbSession).SetAttributeBoolean(AttributeType.TcpipKeepalive, true);
                ((TcpipSocket)mbSession).Timeout = 3000;
            }
        }

        private void InitializeINSTRSession()
        {
            // Acts only on "INSTR" resources. It sets END handling, TCP options, queue and buffer
            // sizes and a 3000 ms timeout, which QueryString later overwrites with timeOut.
            if (mbSession.ResourceName.Contains("INSTR"))
            {
                ((TcpipSession)mbSession).SetAttributeBoolean(AttributeType.SendEndEn, false);
                ((TcpipSession)mbSession).SetAttributeBoolean(AttributeType.SuppressEndEn, false);
                ((TcpipSession)mbSession).SetAttributeInt16(AttributeType.MaxQueueLength, 16393);
                ((TcpipSession)mbSession).DefaultBufferSize = 16393;
                ((TcpipSession)mbSession).SetAttributeBoolean(AttributeType.FileAppendEn, false);
                ((TcpipSession)mbSession).SetAttributeBoolean(AttributeType.TcpipNodelay, true);
                ((TcpipSession)mbSession).SetAttributeBoolean(AttributeType.TcpipKeepalive, true);
                ((TcpipSession)mbSession).IOProtocol = NationalInstruments.VisaNS.IOProtocol.Normal;
                ((TcpipSession)mbSession).SetBufferSize(BufferTypes.OutBuffer, 20000);
                ((TcpipSession)mbSession).Timeout = 3000;
            }
        }

        /// <summary>
        /// Gets the device information of the connected device
        /// </summary>
        /// <returns>DeviceIdentificationInfo</returns>
        public DeviceIdentificationInfo GetDeviceInfoOfConnectedDevice()
        {
            // Uses AsyncQueryString directly, outside the semaphore and without flushing.
            string command = ReplaceCommonEscapeSequences("*IDN?\n");
            string[] deviceInfo = AsyncQueryString(command).Split(',');
            DeviceIdentificationInfo deviceIdentificationInfo = new DeviceIdentificationInfo();
            // The fields are filled only for a reply of exactly three comma-separated parts;
            // otherwise an empty info object is returned.
            if (deviceInfo.Count() == 3)
            {
                deviceIdentificationInfo.Manufacturer = deviceInfo[0];
                deviceIdentificationInfo.Model = deviceInfo[1];
                deviceIdentificationInfo.FirmWareRevision = deviceInfo[2];
            }
            return deviceIdentificationInfo;
        }

        public string GetHardWareInterfaceName()
        {
            // Returns the last value written by identification, scanning or DisConnect.
            return hardWareInterfaceName;
        }

        public CommunicationProtocol GetCommunicationProtocol()
        {
            // Returns the protocol recorded by the last resource-name build; USB shows as Serial.
            return communicationProtocol;
        }

        /// <summary>
        /// Enables or disables the remote state of the GPIB device
        /// </summary>
        /// <param name="IsRemote">Boolean value indicating whether or not to set remote</param>
        /// <returns>True if the local remote is set</returns>
        public bool EnableLocalRemote(bool IsRemote)
        {
            try
            {
                // For a non-GPIB session, the as-cast yields null and the call throws. The catch
                // turns that, or any ControlRen failure, into false.
                if (IsRemote)
                {
                    (mbSession as GpibSession).ControlRen(RenMode.AssertAddress);
                }
                else
                {
                    (mbSession as GpibSession).ControlRen(RenMode.Deassert);
                }
            }
            catch(System.Exception)
            {
                return false;
            }
            return true;
        }

        public void WriteStringCommand(string data, bool errorCheck = false)
        {
            string returnMessage =string.Empty;
            string readErrorQueue = string.Empty;
            string errorCondition = string.Empty;
            int errorStatus = 0;
            bool foundNowError = false;
            try
            {
                // WriteString is called with its own check off; this method checks afterwards
                // through the IEEE 488.2 standard event status register instead.
                System.Threading.Thread.Sleep(10);
                WriteString(data, false);
                System.Threading.Thread.Sleep(10);
                if (errorCheck)
                {
                    // A reply that is not an integer leaves errorStatus at 0, which skips the
                    // check; any value above 0 causes the first queue entry to be read.
                    int.TryParse((AsyncQueryString("*ESR?\n")).Replace("\n", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out errorStatus);
                    if (errorStatus > 0)
                    {
                        returnMessage = AsyncQueryString("SYST:ERROR?\n");


                        // The rest of the queue is then drained through QueryString until an entry
                        // contains "no error". There is no count limit.
                        do
                        {
                            readErrorQueue = QueryString("SYST:ERROR?", false);
                            if (readErrorQueue.ToLowerInvariant().Contains("no error"))
                            {
                                foundNowError = true;
                            }
                        } while (foundNowError == false);


                        // Raised unless the entry contains "no error", is empty or has "0" before
                        // its first comma. Unlike in WriteString, "too much data" is not exempt.
                        if (returnMessage.ToLowerInvariant().Contains("no error") == false && String.IsNullOrEmpty(returnMessage) == false && returnMessage.Split(',')[0] != "0")
                        {
                            throw new DeviceWriteException { Message = returnMessage };
                        }
                    }

                }

            }
            catch (VisaException visaEx)
            {
                throw new DeviceWriteException { Message = "Write Operation failed", ErrorCode = visaEx.ErrorCode.ToString()};
            }
            catch (DeviceWriteException wrEx)
            {
                // The device's error text is raised again without line feeds.
                throw new DeviceWriteException { Message = wrEx.Message.Replace("\n", "") };
            }
            catch (System.Exception)
            {
                // Any other failure is replaced by a DeviceWriteException carrying returnMessage,
                // which is empty if the error queue had not been read yet.
                throw new DeviceWriteException { Message = returnMessage };
            }
        }

        public string QueryStringCommand(string data)
        {
            string readErrorQueue = string.Empty;
            // Delegates to QueryString without the error check, so it shares the semaphore, the
            // flush and the timeout reset.
            return QueryString(data, false);
        }

        /// <summary>
        /// Sets the connection timeout value
        /// </summary>
        /// <param name="timeout">Timeout value in milli seconds</param>
        public void SetConnectionTimeout(int timeout)
        {
            // The value lasts only until the next QueryString, whose finally block writes timeOut
            // back, or the next WriteString command, which writes oldTimeOut back.
            mbSession.Timeout = timeout;
        }

        /// <summary>
        /// Gets the connection timeout value set
        /// </summary>
        /// <returns>Connection timeout as an integer value</returns>
        public int GetConnectionTimeout()
        {
            // Reads the live session value; with no session open, the null field makes this throw.
            return mbSession.Timeout;
        }
        //The \n and \r are not understood by NI Visa library
        //they need to be replaced by the actual control characters
        private string ReplaceCommonEscapeSequences(string s)
        {
            // Turns the two-character text sequences backslash-n and backslash-r into real control
            // characters. A C# literal such as "*IDN?\n" already holds a real line feed and passes
            // through unchanged.
            return s.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        private bool ValidateConnectionParameters()
        {
            return true;
        }

        /// <summary>
        /// Constructs the NI Visa specific resource names to build the re quired connection with devices
        /// </summary>
        private string ConstructNiVisaResourceName(bool tryForSocketConnection)
        {
            // Builds the VISA resource string from connectionSettings and records the protocol.
            // COM port "3" gives "ASRL3::INSTR" and board 0, address 5 gives "GPIB0::5::INSTR".
            // TCP/IP gives "TCPIP::<address>::<port>::SOCKET", or "TCPIP::<address>::inst0::INSTR"
            // when tryForSocketConnection is false. Any other protocol yields an empty string.
            string resourceName = string.Empty;
            if (connectionSettings.CommunicationProtocol == CommunicationProtocol.Serial || connectionSettings.CommunicationProtocol == CommunicationProtocol.USB)
            {
                SerialConnectionSettings serialSettings = (SerialConnectionSettings)connectionSettings;
                resourceName = "ASRL" + serialSettings.ComPortNo.ToString(CultureInfo.InvariantCulture) + "::INSTR";
                communicationProtocol = CommunicationProtocol.Serial;
            }
            else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.IEEE488)
            {
                IEEE488ConnectionSettings ieeeSettings = (IEEE488ConnectionSettings)connectionSettings;
                resourceName = "GPIB" + ieeeSettings.BoardID.ToString(CultureInfo.InvariantCulture) + "::" + ieeeSettings.PrimaryAddress.ToString(CultureInfo.InvariantCulture) + "::INSTR"; ;
                communicationProtocol = CommunicationProtocol.IEEE488;
            }
            else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.TcpIp)
            {
                TcpIpConnectionSettings tcpIpSettings = (TcpIpConnectionSettings)connectionSettings;
                if (tryForSocketConnection)
                {
                    resourceName = "TCPIP::" + tcpIpSettings.Address.ToString() + "::" + tcpIpSettings.PortNo.ToString(CultureInfo.InvariantCulture) + "::SOCKET";
                }
                else
                {
                    resourceName = "TCPIP::" + tcpIpSettings.Address.ToString() + "::inst0::INSTR";
                }
                communicationProtocol = CommunicationProtocol.TcpIp;
            }
            return resourceName;
        }

        public List<string> GetSerialResources()
        {
            string[] resources = ResourceManager.GetLocalManager().FindResources("?*");
            // Case-insensitive match on the ASRL prefix that VISA uses for serial resources.
            return resources.Where(x => x.ToUpperInvariant().StartsWith("ASRL")).ToList();
        }

        public List<string> GetGPIBResources()
        {
            string[] resources = ResourceManager.GetLocalManager().FindResources("?*");
            // The ::INSTR test keeps instrument resources and drops the other GPIB resource
            // classes.
            return resources.Where(x => x.ToUpperInvariant().StartsWith("GPIB")
            && x.ToUpperInvariant().Contains("::INSTR")).ToList();
        }

        private string QueryDevice(string command)
        {
            string returnMessage = string.Empty;
            // On TCP/IP, only the socket branch does any I/O. It writes, reads, then reads up to
            // ten more times until the text ends with a line feed, and clears the session
            // afterwards.
            if (communicationProtocol == CommunicationProtocol.TcpIp)
            {
                if (isSocketConnection)
                {
                    AsyncWriteString(command);
                    returnMessage = mbSession.ReadString();
                    for (int counter = 0; counter < 10; counter++)
                    {
                        if (returnMessage.EndsWith("\n"))
                        {
                            break;
                        }
                        returnMessage += mbSession.ReadString();
                    }

                    mbSession.Clear();
                }
            }

            else
            {
                // Other interfaces query with the 10 s cap and then read SYST:ERROR? once, which
                // takes that entry off the device's queue.
                returnMessage = AsyncQueryString(command);
                string readErrorQueue = AsyncQueryString("SYST:ERROR?\n");

                if (string.IsNullOrEmpty(readErrorQueue) == false && readErrorQueue.Contains("No error") == false && readErrorQueue.Split(',')[0] != "0")
                {
                    var deviceReadException = new DeviceReadException();
                    deviceReadException.Message = "Read Operation failed";
                    deviceReadException.ErrorCode = readErrorQueue;
                }
            }

            return returnMessage;
        }

        //For serial resource we have to iterate over the baudrates to find the connected Power source baudrate.
        public SerialConnectionDeviceInfo ScanDeviceConnectedSerially(string comPort, int baudRate)
        {
            // The local variable shadows the field. Both are pointed at the new session below,
            // because ParseToDeviceInfo reads the field.
            MessageBasedSession mbSession = null;
            SerialConnectionDeviceInfo deviceIdentificationInfo = new SerialConnectionDeviceInfo();

            try
            {
                string command = ReplaceCommonEscapeSequences("*IDN?\n");
                string response = String.Empty;
                // Any existing connection is closed first, even one opened by another instance,
                // because the status is static.
                if (connectionStatus == DeviceConnectionStatus.Connected)
                {
                    DisConnect();
                }
                this.mbSession = mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(comPort);
                // Only a SerialSession on the serial interface is probed; for anything else, the
                // empty result is returned.
                if (mbSession != null && mbSession is SerialSession && ((Session)mbSession).HardwareInterfaceType == HardwareInterfaceType.Serial)
                {
                    ((SerialSession)mbSession).BaudRate = baudRate;
                    ((SerialSession)mbSession).DefaultBufferSize = 16393;
                    ((SerialSession)mbSession).Timeout = 2000;
                    // Probing runs with a 2000 ms timeout, which is set back to timeOut only on
                    // success.
                    SerialSession serialSession = mbSession as SerialSession;
                    // Makes up to two *IDN? attempts at the baud rate already set on the session.
                    ReadOperationResult readStatus = CheckConnectionPerBoadrate(serialSession, baudRate);
                    if (readStatus.IsOperationSuccessful && !String.IsNullOrEmpty(readStatus.DeviceValue))
                    {
                        // Needs exactly six comma-separated fields, the same layout IdentifyDevice
                        // expects for non-GPIB sessions.
                        SerialConnectionDeviceInfo parsedInfo = ParseToDeviceInfo(readStatus.DeviceValue, comPort);
                        if (!string.IsNullOrEmpty(parsedInfo.Model))
                        {
                            this.mbSession = mbSession;
                            // ComPortNo is taken from the session's interface number, so ASRL3
                            // gives "3". Parity maps Even to Even and every other parity to None;
                            // stop bits map One to 1 and every other setting to 0.
                            SerialConnectionSettings serialConnectionSettings = new SerialConnectionSettings { BaudRate = baudRate, ComPortNo = serialSession.HardwareInterfaceNumber.ToString(CultureInfo.InvariantCulture) };
                            serialConnectionSettings.Parity = (serialSession.Parity == NationalInstruments.VisaNS.Parity.Even) ? DeviceCommunication.Entities.Parity.Even : DeviceCommunication.Entities.Parity.None;
                            serialConnectionSettings.StopBit = (serialSession.StopBits == StopBitType.One) ? 1 : 0;
                            deviceIdentificationInfo.ConnectionSettings = serialConnectionSettings;
                            hardWareInterfaceName = mbSession.HardwareInterfaceName;
                            parsedInfo.ConnectionSettings = serialConnectionSettings;
                            deviceIdentificationInfo = parsedInfo;
                            ((SerialSession)mbSession).Timeout = timeOut;
                        }
                        else
                        {
                            // A reply without a model disposes the session and clears the field,
                            // so later calls see no open session.
                            mbSession.Dispose();
                            mbSession = null;
                            this.mbSession = null;
                        }
                    }
                    else
                    {
                        mbSession.Dispose();
                        mbSession = null;
                        this.mbSession = null;
                    }
                }
            }
            catch (VisaException)
            {
                // Any failure disposes the session and returns the empty result.
                if (mbSession != null)
                {
                    mbSession.Dispose();
                }
                mbSession = null;
            }
            catch (System.Exception)
            {
                if (mbSession != null)
                {
                    mbSession.Dispose();
                }
                mbSession = null;
            }
            return deviceIdentificationInfo;
        }

        public GPIBConnectionDeviceInfo ScanDeviceConnectedThroughGPIB(string address, int boardID)
        {
            // Unlike the serial scan, this sets the field only after a successful parse.
            MessageBasedSession mbSession = null;
            GPIBConnectionDeviceInfo deviceIdentificationInfo = new GPIBConnectionDeviceInfo();

            try
            {
                string command = ReplaceCommonEscapeSequences("*IDN?\n");
                string response = String.Empty;
                if (connectionStatus == DeviceConnectionStatus.Connected)
                {
                    DisConnect();
                }
                // address is the full VISA resource string, for example "GPIB0::5::INSTR".
                mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(address.ToString(CultureInfo.InvariantCulture));
                if (mbSession != null && mbSession is GpibSession && ((Session)mbSession).HardwareInterfaceType == HardwareInterfaceType.Gpib)
                {
                    GpibSession gpibSession = mbSession as GpibSession;
                    // Makes up to two *IDN? attempts with the session's default timeout.
                    ReadOperationResult readStatus = CheckConnectionGPIB(gpibSession);
                    if (readStatus.IsOperationSuccessful && !String.IsNullOrEmpty(readStatus.DeviceValue))
                    {
                        // Needs seven fields; the parse also sets connectionStatus to Connected.
                        GPIBConnectionDeviceInfo parsedInfo = ParseToGPIBDeviceInfo(readStatus.DeviceValue, address);
                        if (!string.IsNullOrEmpty(parsedInfo.Model))
                        {
                            this.mbSession = mbSession;
                            // BoardID and PrimaryAddress are read back from the open session.
                            IEEE488ConnectionSettings gPIBConnectionSettings = new IEEE488ConnectionSettings { BoardID = gpibSession.HardwareInterfaceNumber, PrimaryAddress = gpibSession.PrimaryAddress.ToString(CultureInfo.InvariantCulture) };
                            deviceIdentificationInfo.ConnectionSettings = gPIBConnectionSettings;
                            hardWareInterfaceName = mbSession.HardwareInterfaceName;
                            parsedInfo.ConnectionSettings = gPIBConnectionSettings;
                            deviceIdentificationInfo = parsedInfo;
                            ((GpibSession)mbSession).Timeout = timeOut;
                        }
                        else
                        {
                            mbSession.Dispose();
                            mbSession = null;
                        }
                    }
                    else
                    {
                        mbSession.Dispose();
                        mbSession = null;
                    }
                }
            }
            catch (VisaException)
            {
                if (mbSession != null)
                {
                    mbSession.Dispose();
                }
                mbSession = null;
            }
            catch (System.Exception)
            {
                if (mbSession != null)
                {
                    mbSession.Dispose();
                }
                mbSession = null;
            }
            return deviceIdentificationInfo;
        }

        public ProductSimulationParameters GetSimParameters()
        {
            // Null until UpdateDeviceParams has run.
            return this.deviceParams;
        }

        public void UpdateDeviceParams(DeviceIdentificationInfo modelInfo)
        {
            // Any exception from LoadFromFile propagates before any of the three fields is
            // assigned, so the previous parameters stay in place.
            string modelName = modelInfo.ModelID;
            // Parameters are loaded from "Simulation/<ProductRangeID>/<ModelID without '/'>.xml".
            // For example, "AB12" gives "Simulation/AB/AB12.xml".
            this.productParams = Product.LoadFromFile(System.IO.Path.Combine("Simulation", modelInfo.ProductRangeID, modelName.Replace(@"/", string.Empty) + @".xml"));
            this.deviceParams = new ProductSimulationParameters();
            this.deviceParams = this.productParams.SimulationParameters;
            this.deviceIdentificationInfo = modelInfo;
        }

        public void SetPowerModel(DeviceIdentificationInfo modelInfo)
        {

        }

        /// <summary>
        /// Up to two Query attempts. A VisaException on the first is retried; on the second it
        /// leaves IsOperationSuccessful false. Other exceptions reach the caller.
        /// </summary>
        private ReadOperationResult CheckConnectionPerBoadrate(SerialSession serialSession, int baudrate)
        {
            ReadOperationResult readStatus = new ReadOperationResult();
            int numberOfTries = 2;
            for (int retry = 1; retry <= numberOfTries; retry++)
            {
                readStatus.IsOperationSuccessful = false;
                try
                {
                    string command = ReplaceCommonEscapeSequences("*IDN?\n");
                    string response = serialSession.Query(command);
                    readStatus.IsOperationSuccessful = true;
                    readStatus.DeviceValue = response;
                    break;
                }
                catch (VisaException serEx)
                {
                    if (retry == numberOfTries)
                    {
                        string ex = serEx.Message;
                    }
                    continue;
                }
            }
            return readStatus;
        }

        /// <summary>
        /// GPIB twin of the serial probe, with the same two attempts and the same VisaException
        /// handling.
        /// </summary>
        private ReadOperationResult CheckConnectionGPIB(GpibSession gpibSession)
        {
            ReadOperationResult readStatus = new ReadOperationResult();
            int numberOfTries = 2;
            for (int retry = 1; retry <= numberOfTries; retry++)
            {
                readStatus.IsOperationSuccessful = false;
                try
                {
                    string command = ReplaceCommonEscapeSequences("*IDN?\n");
                    string response = gpibSession.Query(command);
                    readStatus.IsOperationSuccessful = true;
                    readStatus.DeviceValue = response;
                    break;
                }
                catch (VisaException serEx)
                {
                    if (retry == numberOfTries)
                    {
                        string ex = serEx.Message;
                    }
                    continue;
                }
            }
            return readStatus;
        }

        /// <summary>
        /// Uses the same field layout and ModelID rule as IdentifyDevice for six-field replies. It
        /// also records the interface name from the mbSession field, which must already hold the
        /// session.
        /// </summary>
        private SerialConnectionDeviceInfo ParseToDeviceInfo(string response, string resourceName)
        {
            string[] deviceInfo = response.Split(',');
            SerialConnectionDeviceInfo deviceIdentificationInfo = new SerialConnectionDeviceInfo();
            // Any count other than six returns an object with no model, which the caller treats as
            // no device.
            if (deviceInfo.Count() == 6)
            {
                deviceIdentificationInfo.DeviceConnectionString = resourceName;
                deviceIdentificationInfo.Manufacturer = deviceInfo[0].Replace("\n", string.Empty);
                string[] specialChars = deviceInfo[1].Split('-');

                deviceIdentificationInfo.Model = deviceInfo[1].Replace("\n", string.Empty);
                deviceIdentificationInfo.Model = deviceIdentificationInfo.Model.Trim();
                deviceIdentificationInfo.ModelID = (specialChars[0] + int.Parse(specialChars[1]).ToString()).Replace("\n", string.Empty);
                deviceIdentificationInfo.SerialNo = deviceInfo[2].Replace("\n", string.Empty);
                deviceIdentificationInfo.FirmWareRevision = deviceInfo[4].Replace("\"\n", string.Empty);
                deviceIdentificationInfo.ProductRangeID = System.Text.RegularExpressions.Regex.Replace(deviceIdentificationInfo.ModelID, "[^A-Z]+", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                hardWareInterfaceName = mbSession.HardwareInterfaceName;
                deviceIdentificationInfo.ChassisAddress = 1;

            }
            return deviceIdentificationInfo;
        }

        /// <summary>
        /// Seven-field GPIB variant. Unlike the serial parse, it sets connectionStatus to Connected
        /// and leaves hardWareInterfaceName to the caller.
        /// </summary>
        private GPIBConnectionDeviceInfo ParseToGPIBDeviceInfo(string response, string resourceName)
        {
            string[] deviceInfo = response.Split(',');
            GPIBConnectionDeviceInfo deviceIdentificationInfo = new GPIBConnectionDeviceInfo();
            if (deviceInfo.Count() == 7)
            {
                deviceIdentificationInfo.DeviceConnectionString = resourceName;
                deviceIdentificationInfo.Manufacturer = deviceInfo[0].Replace("\n", string.Empty);
                string[] specialChars = deviceInfo[1].Split('-');

                deviceIdentificationInfo.Model = deviceInfo[1].Replace("\n", string.Empty);
                deviceIdentificationInfo.Model = deviceIdentificationInfo.Model.Trim();
                deviceIdentificationInfo.ModelID = (specialChars[0] + int.Parse(specialChars[1]).ToString()).Replace("\n", string.Empty);
                deviceIdentificationInfo.SerialNo = deviceInfo[2].Replace("\n", string.Empty);
                deviceIdentificationInfo.FirmWareRevision = deviceInfo[4].Replace("\"\n", string.Empty);
                deviceIdentificationInfo.ProductRangeID = System.Text.RegularExpressions.Regex.Replace(deviceIdentificationInfo.ModelID, "[^A-Z]+", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                connectionStatus = DeviceConnectionStatus.Connected;
                deviceIdentificationInfo.ChassisAddress = 1;

            }
            return deviceIdentificationInfo;
        }
    }

}

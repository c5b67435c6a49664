using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DeviceCommunication.Logging;
using RPC;
using VXI;
using XDR;

namespace DCRegen.Models.LxiBrowser
{
    /// <summary>
    /// Finds VXI-11 (LXI) instruments on the local subnet: a portmapper GETPORT call for the
    /// VXI-11 core program is broadcast over UDP to port 111, and every instrument that answers is
    /// asked *IDN? over its core channel (create_link, device_write, device_read, destroy_link).
    /// Each instrument found is reported through GotNewData.
    /// </summary>
    public class VXIBrowser
    {
        private const uint GetPortProcedure = 3;
        private const uint ProtocolTcp = 6;
        private const uint DeviceFlagEnd = 8;
        private const int ReplyWaitMilliseconds = 2000;
        private const int IoTimeoutMilliseconds = 2000;

        private uint transactionId = (uint)Environment.TickCount;

        public ObservableCollection<LXIBrowseData> lxi_browser_list { get; set; }

        public event EventHandler<LXIBrowseData> GotNewData;

        /// <summary>
        /// Scans the subnet of the given local address. Returns when every instrument that answered
        /// the broadcast has been asked for its identity; a null address scans nothing.
        /// </summary>
        public void ScanOn(IPAddress localIP)
        {
            if (localIP == null)
            {
                return;
            }

            foreach (KeyValuePair<IPAddress, uint> responder in FindCorePorts(localIP))
            {
                try
                {
                    LXIBrowseData browseData = Identify(responder.Key, (int)responder.Value);
                    if (browseData != null)
                    {
                        GotNewData?.Invoke(this, browseData);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "LXI: no identity from " + responder.Key + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Broadcasts the GETPORT call and collects, per responding address, the TCP port of its
        /// VXI-11 core channel.
        /// </summary>
        private Dictionary<IPAddress, uint> FindCorePorts(IPAddress localIP)
        {
            Dictionary<IPAddress, uint> responders = new Dictionary<IPAddress, uint>();
            uint xid = ++transactionId;

            byte[] arguments = Concat(Writer.ToUnsigned(DeviceCore.ProgramNumber), Writer.ToUnsigned(DeviceCore.Version), Writer.ToUnsigned(ProtocolTcp), Writer.ToUnsigned(0));
            byte[] call = BuildCall(xid, PortmapperInfo.Program, PortmapperInfo.Version, GetPortProcedure, arguments);

            using (UdpClient udp = new UdpClient(new IPEndPoint(localIP, 0)))
            {
                udp.EnableBroadcast = true;
                udp.Send(call, call.Length, new IPEndPoint(GetBroadcastAddress(localIP), PortmapperInfo.Port));

                Stopwatch stopwatch = Stopwatch.StartNew();
                while (stopwatch.ElapsedMilliseconds < ReplyWaitMilliseconds)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, ReplyWaitMilliseconds - (int)stopwatch.ElapsedMilliseconds);
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply;
                    try
                    {
                        reply = udp.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        break;
                    }

                    uint offset;
                    if (ReadReply(reply, xid, out offset) && reply.Length >= offset + 4)
                    {
                        uint port = Reader.ToUInt32(reply, offset);
                        if (port != 0 && !responders.ContainsKey(remote.Address))
                        {
                            responders.Add(remote.Address, port);
                        }
                    }
                }
            }

            return responders;
        }

        /// <summary>
        /// Opens a link to the instrument's "inst0", sends *IDN? and reads the answer into a new
        /// LXIBrowseData. A unit reached directly answers as chassis 1.
        /// </summary>
        private LXIBrowseData Identify(IPAddress address, int port)
        {
            using (TcpClient tcp = new TcpClient())
            {
                if (!tcp.ConnectAsync(address, port).Wait(IoTimeoutMilliseconds))
                {
                    return null;
                }
                tcp.ReceiveTimeout = IoTimeoutMilliseconds;
                tcp.SendTimeout = IoTimeoutMilliseconds;
                NetworkStream stream = tcp.GetStream();

                // create_link: client id, no lock, lock timeout, device name
                byte[] reply = CallCore(stream, DeviceCore.CreateLink, Concat(Writer.ToUnsigned(0), Writer.ToBoolean(false), Writer.ToUnsigned(0), Writer.ToString("inst0")));
                uint offset;
                if (!ReadCoreReply(reply, out offset))
                {
                    return null;
                }
                uint linkId = Reader.ToUInt32(reply, offset + 4);

                string identity = null;
                try
                {
                    // device_write: link, io timeout, lock timeout, END flag, data
                    reply = CallCore(stream, DeviceCore.DeviceWrite, Concat(Writer.ToUnsigned(linkId), Writer.ToUnsigned(IoTimeoutMilliseconds), Writer.ToUnsigned(0), Writer.ToUnsigned(DeviceFlagEnd), Writer.ToString("*IDN?\n")));
                    if (ReadCoreReply(reply, out offset))
                    {
                        // device_read: link, request size, io timeout, lock timeout, flags, term char
                        reply = CallCore(stream, DeviceCore.DeviceRead, Concat(Writer.ToUnsigned(linkId), Writer.ToUnsigned(1024), Writer.ToUnsigned(IoTimeoutMilliseconds), Writer.ToUnsigned(0), Writer.ToUnsigned(0), Writer.ToUnsigned(0)));
                        if (ReadCoreReply(reply, out offset))
                        {
                            identity = Reader.ToString(reply, offset + 8);
                        }
                    }
                }
                finally
                {
                    CallCore(stream, DeviceCore.DestroyLink, Writer.ToUnsigned(linkId));
                }

                if (string.IsNullOrWhiteSpace(identity))
                {
                    return null;
                }

                string[] fields = identity.Trim().Split(',');
                LXIBrowseData browseData = new LXIBrowseData
                {
                    IPAddress = address,
                    HostName = GetHostName(address),
                    Manufacturer = fields[0].Trim(),
                    Model = fields.Length > 1 ? fields[1].Trim() : string.Empty,
                    SerialNumber = fields.Length > 2 ? fields[2].Trim() : string.Empty,
                    Firmware = fields.Length > 3 ? string.Join(",", fields.Skip(3).Select(x => x.Trim())) : string.Empty,
                    Chassis = 1
                };
                return browseData;
            }
        }

        /// <summary>
        /// Sends one call of the VXI-11 core program as a single record and returns the reply
        /// record.
        /// </summary>
        private byte[] CallCore(NetworkStream stream, uint procedure, byte[] arguments)
        {
            byte[] call = BuildCall(++transactionId, DeviceCore.ProgramNumber, DeviceCore.Version, procedure, arguments);
            stream.Write(Concat(Writer.ToUnsigned(0x80000000u | (uint)call.Length), call), 0, call.Length + 4);

            MemoryStream record = new MemoryStream();
            bool lastFragment = false;
            while (!lastFragment)
            {
                byte[] marker = ReadExactly(stream, 4);
                uint header = Reader.ToUInt32(marker, 0);
                lastFragment = (header & 0x80000000u) != 0;
                byte[] fragment = ReadExactly(stream, (int)(header & 0x7FFFFFFFu));
                record.Write(fragment, 0, fragment.Length);
            }
            return record.ToArray();
        }

        /// <summary>
        /// True when the record is an accepted, successful reply whose VXI-11 error code is zero;
        /// offset then points at that error code.
        /// </summary>
        private bool ReadCoreReply(byte[] reply, out uint offset)
        {
            return ReadReply(reply, transactionId, out offset) && reply.Length >= offset + 4 && Reader.ToUInt32(reply, offset) == (uint)Device_ErrorCode.NoError;
        }

        /// <summary>
        /// Checks an RPC reply (RFC 1057) for the transaction id, an accepted message and a
        /// successful call; offset then points at the procedure's results.
        /// </summary>
        private static bool ReadReply(byte[] reply, uint xid, out uint offset)
        {
            offset = 0;
            if (reply == null || reply.Length < 24)
            {
                return false;
            }
            if (Reader.ToUInt32(reply, 0) != xid || Reader.ToUInt32(reply, 4) != (uint)RPC.MessageType.REPLY || Reader.ToUInt32(reply, 8) != (uint)ReplyStatus.MSG_ACCEPTED)
            {
                return false;
            }

            // verifier: flavor, length and its body padded to four bytes
            uint verifierLength = Reader.ToUInt32(reply, 16);
            offset = 20 + ((verifierLength + 3) / 4 * 4);
            if (reply.Length < offset + 4 || Reader.ToUInt32(reply, offset) != (uint)AcceptStatus.SUCCESS)
            {
                return false;
            }
            offset += 4;
            return true;
        }

        /// <summary>
        /// An RPC call message with null credentials and verifier.
        /// </summary>
        private static byte[] BuildCall(uint xid, uint program, uint version, uint procedure, byte[] arguments)
        {
            return Concat(
                Writer.ToUnsigned(xid),
                Writer.ToUnsigned((uint)RPC.MessageType.CALL),
                Writer.ToUnsigned(2),
                Writer.ToUnsigned(program),
                Writer.ToUnsigned(version),
                Writer.ToUnsigned(procedure),
                Writer.ToUnsigned(0), Writer.ToUnsigned(0),
                Writer.ToUnsigned(0), Writer.ToUnsigned(0),
                arguments);
        }

        /// <summary>
        /// The broadcast address of the subnet that the local address belongs to; the limited
        /// broadcast address when its interface is not found.
        /// </summary>
        private static IPAddress GetBroadcastAddress(IPAddress localIP)
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.Equals(localIP) && unicast.IPv4Mask != null)
                    {
                        byte[] address = localIP.GetAddressBytes();
                        byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                        byte[] broadcast = new byte[address.Length];
                        for (int i = 0; i < address.Length; i++)
                        {
                            broadcast[i] = (byte)(address[i] | ~mask[i]);
                        }
                        return new IPAddress(broadcast);
                    }
                }
            }
            return IPAddress.Broadcast;
        }

        private static string GetHostName(IPAddress address)
        {
            try
            {
                return Dns.GetHostEntry(address).HostName;
            }
            catch (Exception)
            {
                return address.ToString();
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("Connection closed by the instrument");
                }
                read += n;
            }
            return buffer;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(x => x).ToArray();
        }
    }
}

/*
 * Collects VXI-11 core-channel constants: the RPC program and version identifying the service, the
 * procedure numbers for each device operation, and the error codes a device reply can carry.
 */
using System;
using System.Buffers.Binary;
using System.Net.Sockets;

namespace VXI
{
    //From VXI-11 by VMEbus System for Instrumentation VXIbus Consortium
    public static class DeviceCore
    {
        /// <summary>
        /// Program number and version together identify this service within an RPC call header.
        /// </summary>
        public const uint ProgramNumber = 0x607af;
        public const uint Version = 1;

        /// <summary>
        /// Procedure numbers are not contiguous: 21 and 24 have no constant here.
        /// </summary>
        public const uint CreateLink = 10;
        public const uint DeviceWrite = 11;
        public const uint DeviceRead = 12;
        public const uint DeviceReadSTB = 13;
        public const uint DeviceTrigger = 14;
        public const uint DeviceClear = 15;
        public const uint DeviceRemote = 16;
        public const uint DeviceLocal = 17;
        public const uint DeviceLock = 18;
        public const uint DeviceUnlock = 19;
        public const uint DeviceEnableSRQ = 20;
        public const uint DeviceDoCmd = 22;
        public const uint DestroyLink = 23;
        public const uint CreateIntrChan = 25;
        public const uint DestoryIntrChan = 26;
    }

    /// <summary>
    /// Codes skip values; casting an unlisted integer gives an unnamed value, not Unknown.
    /// </summary>
    public enum Device_ErrorCode
    {
        NoError = 0,
        SyntaxError = 1,
        DeviceNotAccessible = 3,
        InvalidLinkIdentifier = 4,
        ParameterError = 5,
        ChannelNotEstablished = 6,
        OperationNotSupported = 8,
        OutOfResources = 9,
        DeviceLockedByAnotherLink = 11,
        NoLockHeldByThisLink = 12,
        IOTimeout = 15,
        IOError = 17,
        InvalidAddress = 21,
        Abort = 23,
        ChannelAlreadyEstablished = 29,
        Unknown = 30
    }
}

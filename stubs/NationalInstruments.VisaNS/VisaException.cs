// Stand-in for the NI-VISA .NET API (NationalInstruments.VisaNS), which no registry serves here: only the members that DeviceCommunication calls.
using System;

namespace NationalInstruments.VisaNS
{
    /// <summary>
    /// A failed VISA operation. ErrorCode holds the negative VISA status code as an int.
    /// </summary>
    public class VisaException : Exception
    {
        /// <summary>VI_ERROR_INV_OBJECT: the session is closed.</summary>
        internal const int InvalidObject = -1073807346;
        /// <summary>VI_ERROR_RSRC_NFOUND: no such resource, or nothing answers there.</summary>
        internal const int ResourceNotFound = -1073807343;
        /// <summary>VI_ERROR_INV_RSRC_NAME</summary>
        internal const int InvalidResourceName = -1073807342;
        /// <summary>VI_ERROR_TMO</summary>
        internal const int Timeout = -1073807339;
        /// <summary>VI_ERROR_IO</summary>
        internal const int IOError = -1073807298;
        /// <summary>VI_ERROR_CONN_LOST</summary>
        internal const int ConnectionLost = -1073807194;

        public VisaException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public VisaException(int errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}

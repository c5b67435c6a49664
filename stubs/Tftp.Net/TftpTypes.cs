// Stand-in for the Tftp.Net library, which no registry serves here: only the types and members that DeviceCommunication uses.
using System.IO;
using System.Net;

namespace Tftp.Net
{
    public delegate void TftpServerEventHandler(ITftpTransfer transfer, EndPoint client);

    public delegate void TftpEventHandler(ITftpTransfer transfer);

    public delegate void TftpProgressHandler(ITftpTransfer transfer, TftpTransferProgress progress);

    public delegate void TftpErrorHandler(ITftpTransfer transfer, TftpTransferError error);

    /// <summary>
    /// One read or write request that a TftpServer received. The request handler either starts it
    /// with a stream or cancels it. Events are raised on the transfer's own thread; the stream is
    /// disposed when the transfer ends, before OnFinished or OnError.
    /// </summary>
    public interface ITftpTransfer
    {
        event TftpProgressHandler OnProgress;

        event TftpEventHandler OnFinished;

        event TftpErrorHandler OnError;

        /// <summary>
        /// The file name the client asked for, as sent.
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// Runs the transfer on its own thread: a read request sends the stream's content, a write
        /// request writes what the client uploads into the stream.
        /// </summary>
        void Start(Stream data);

        /// <summary>
        /// Sends the error to the client and ends the transfer without raising events.
        /// </summary>
        void Cancel(TftpErrorPacket reason);
    }

    /// <summary>
    /// A TFTP ERROR packet's code and message (RFC 1350).
    /// </summary>
    public class TftpErrorPacket
    {
        public TftpErrorPacket(ushort errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage ?? string.Empty;
        }

        public static TftpErrorPacket FileNotFound { get; } = new TftpErrorPacket(1, "File not found");

        public static TftpErrorPacket AccessViolation { get; } = new TftpErrorPacket(2, "Access violation");

        public static TftpErrorPacket FileAlreadyExists { get; } = new TftpErrorPacket(6, "File already exists");

        public ushort ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public override string ToString()
        {
            return ErrorCode + " - " + ErrorMessage;
        }
    }

    /// <summary>
    /// How far a transfer got. TotalBytes is -1 when the size is not known (uploads, unseekable streams).
    /// </summary>
    public class TftpTransferProgress
    {
        public TftpTransferProgress(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; private set; }

        public long TotalBytes { get; private set; }

        public override string ToString()
        {
            return TotalBytes < 0 ? TransferredBytes + " bytes" : TransferredBytes + "/" + TotalBytes + " bytes";
        }
    }

    /// <summary>
    /// Why a transfer failed: an ERROR packet from the client, a timeout, or a local exception.
    /// </summary>
    public class TftpTransferError
    {
        public TftpTransferError(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }
}

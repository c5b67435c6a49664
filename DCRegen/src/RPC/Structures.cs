/*
 * Holds portmapper constants and RPC message-header enumerations with fixed numeric codes.
 */
namespace RPC
{
	//Taken from RFC 1057
	public static class PortmapperInfo
	{
		public const int Port = 111;
		public const uint Program = 100000;
		public const uint Version = 2;
	}

	/// <summary>
	/// Explicit values let casts between these enums and received header integers round-trip.
	/// </summary>
	public enum MessageType { CALL = 0, REPLY = 1 }
	public enum ReplyStatus { MSG_ACCEPTED = 0, MSG_DENIED = 1 }
	public enum AcceptStatus { SUCCESS = 0, PROG_UNAVAIL = 1, PROG_MISMATCH = 2, PROC_UNAVAIL = 3, GARBAGE_ARGS = 4, SYSTEM_ERR = 5 }
	public enum RejectStatus { RPC_MISMATCH = 0, AUTH_ERROR = 1 }
}

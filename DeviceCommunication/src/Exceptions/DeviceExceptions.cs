/*
 * Lets an exception carry a message that is set after it is built. When no text is set, Message
 * falls back to Exception's default message.
 */
using System;

namespace DeviceCommunication.Exceptions
{
    /// <summary>
    /// Keeps the text that an object initialiser sets, so that Exception.Message gives it back.
    /// </summary>
    public abstract class DeviceExceptionBase : Exception
    {
        protected string text;

        public override string Message
        {
            get { return text ?? base.Message; }
        }
    }

    public class DeviceException : DeviceExceptionBase
    {
        /// <summary>
        /// Hides the base Message with a settable property. The getter goes through the override,
        /// so catching the exception as Exception still yields the assigned text.
        /// </summary>
        public new string Message
        {
            get { return base.Message; }
            set { text = value; }
        }

        public string ErrorCode { get; set; }
    }

    public class DeviceConnectionException : DeviceException { }

    public class DeviceCommunicationException : DeviceException { }

    public class DeviceReadException : DeviceException { }

    public class DeviceWriteException : DeviceException { }

    public class DeviceModelNotSupportedException : DeviceException { }

    public class InvalidConnectionParameterException : DeviceException { }
}

/*
 * Contract for logging severity-tagged messages or exceptions with context.
 */
namespace DeviceCommunication.Logging
{
    using System;
    using DeviceCommunication.Logging;

    public interface ILogger
    {
        void Log(Logger.LogSeverity severity, string message);
        void Log(Exception ex, string message);
    }
}

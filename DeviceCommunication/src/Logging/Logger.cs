/*
 * Formats each entry as a local timestamp with milliseconds, then the severity in brackets, then
 * the message. It sends the line to the trace listeners, then appends it to DCRegen.log in the
 * program's base directory. A lock stops concurrent writers from interleaving their lines in the
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DeviceCommunication.Logging
{
    /// <summary>
    /// Writes each entry to the trace and to DCRegen.log beside the program.
    /// </summary>
    public static class Logger
    {
        public enum LogSeverity
        {
            /// <summary>
            /// Names print as declared, so Error and ERROR are separate values that produce
            /// "[Error]" and "[ERROR]".
            /// </summary>
            Trace, Verbose, Debug, Info, Information, Warning, Error, ERROR, Critical, Fatal
        }

        private static readonly object syncObject = new object();

        public static string LogFile { get; } = Path.Combine(AppContext.BaseDirectory, "DCRegen.log");

        public static void Log(LogSeverity severity, string message)
        {
            Write(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, severity, message));
        }

        public static void Log(Exception ex, string message)
        {
            // Exception entries are always tagged Error, and the exception's ToString, including
            // its stack trace, follows on the next line.
            Write(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}{4}", DateTime.Now, LogSeverity.Error, message, Environment.NewLine, ex));
        }

        private static void Write(string line)
        {
            Trace.WriteLine(line);
            lock (syncObject)
            {
                try
                {
                    // IO and access failures are swallowed, so a locked or read-only log file
                    // never stops the caller. The trace copy was already written.
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}

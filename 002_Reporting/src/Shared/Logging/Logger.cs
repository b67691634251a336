/*
 * Each level has a plain and an exception-first overload, and all ten forward to Write, which
 * differs between them only in the level tag it prints.
 */
using System;

namespace Lanvevo.AntiMalware.Shared.Logging
{
    /// <summary>
    /// Writes timestamped log lines to the standard error stream.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string format, params object[] args) => Write("DEBUG", null, format, args);

        public static void Debug(Exception ex, string format, params object[] args) => Write("DEBUG", ex, format, args);

        public static void Info(string format, params object[] args) => Write("INFO", null, format, args);

        public static void Info(Exception ex, string format, params object[] args) => Write("INFO", ex, format, args);

        public static void Warn(string format, params object[] args) => Write("WARN", null, format, args);

        public static void Warn(Exception ex, string format, params object[] args) => Write("WARN", ex, format, args);

        public static void Error(string format, params object[] args) => Write("ERROR", null, format, args);

        public static void Error(Exception ex, string format, params object[] args) => Write("ERROR", ex, format, args);

        public static void Fatal(string format, params object[] args) => Write("FATAL", null, format, args);

        public static void Fatal(Exception ex, string format, params object[] args) => Write("FATAL", ex, format, args);

        private static void Write(string level, Exception ex, string format, object[] args)
        {
            // Without args the format is printed as is, so stray braces are harmless; with args a
            // literal brace must be doubled or string.Format throws FormatException.
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            // The exception is appended after a space through its ToString, so its type, message
            // and stack trace follow the message; local time is shown to the millisecond.
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, ex == null ? string.Empty : " " + ex);
        }
    }
}

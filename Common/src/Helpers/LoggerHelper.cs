/*
 * Writes one trace line per call, stamped with the local time to the millisecond, the level tag
 * and the calling member, whose name the compiler fills in through CallerMemberName.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Common.Helpers
{
    /// <summary>
    /// Writes one line a call to the trace listeners, with the level and the calling member.
    /// </summary>
    public static class LoggerHelper
    {
        public static void Info(string message = "*", int line = 0, [CallerMemberName] string caller = "") => Write("INFO", message, caller);

        public static void Debug(string message = "*", [CallerMemberName] string caller = "") => Write("DEBUG", message, caller);

        public static void Warn(string message = "*", [CallerMemberName] string caller = "") => Write("WARN", message, caller);

        public static void Error(string message = "*", [CallerMemberName] string caller = "") => Write("ERROR", message, caller);

        /// <summary>
        /// All four levels write through here, so this format holds for every entry: for example,
        /// Warn called inside Load gives "[WARN] Load: message" after the timestamp.
        /// </summary>
        private static void Write(string level, string message, string caller)
        {
            Trace.WriteLine($"{System.DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{level}] {caller}: {message}");
        }
    }
}

/*
 * Formats log lines with invariant culture and passes each to Trace.WriteLine; the category is
 * only written into the text.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace TALTALOR.Common.Logging
{
    public enum LogCategory
    {
        Func,
        PerDiag,
        DEBUG,
        DEBUG_INFO,
        REGRESSION,
        INFORMATION,
        MESSAGE,
        ERROR,
        EXCEPTION,
        WaferStage,
        Simulation,
        Peripheral,
        Debug,
        Information,
        Warning,
        Error,
        Fatal,
    }

    /// <summary>
    /// Writes one line per call (time, category, source, message) to the trace listeners that the
    /// host program has set up.
    /// </summary>
    public static class Log
    {
        public static void WriteIfEnabled(LogCategory category, string source, string format, params object[] args)
        {
            // With no arguments the format is used as it is, so braces in a plain message do not
            // make string.Format throw.
            string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, category, source, message));
        }

        public static void WriteExceptionCatch(string source, Exception exception)
        {
            // The exception is an argument, not the format, so braces in its text are safe, and
            // its ToString, with the stack trace, is what gets written.
            WriteIfEnabled(LogCategory.EXCEPTION, source, "{0}", exception);
        }
    }
}

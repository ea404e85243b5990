/*
 * Maps the device code's LogLevel flags onto the Loger's own levels and its error output.
 */
using System;
using System.Diagnostics;

namespace ZALRELIN.Common
{
    internal static partial class Loger
    {
        public static void WriteLine(string message, LogLevel level)
        {
            // Debug wins over Detail, then Info, and the routing bits are ignored: Info | ToFile
            // gives Info, and Debug | Detail gives Debug.
            LogerLevel target = (level & LogLevel.Debug) == LogLevel.Debug ? LogerLevel.Debug
                : (level & LogLevel.Detail) == LogLevel.Detail ? LogerLevel.Trace : LogerLevel.Info;
            WriteLine(message, target);
        }

        public static void WriteLine(string message, Exception ex)
        {
            WriteLine(ex, true, message);
        }

        public static void Write(string message, Exception ex)
        {
            Write(message + ": " + ex.Message + Environment.NewLine + ex.StackTrace, LogerLevel.Error);
        }
    }
}

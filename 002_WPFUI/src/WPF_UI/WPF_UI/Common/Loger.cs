/*
 * Sends log text to the System.Diagnostics.Trace listeners and flushes after every write;
 * WriteLine filters by a fixed level mask, while Write and the exception overload write without
 * filtering.
 */
using System;
using System.Diagnostics;
using ZALRELIN.iTunesApp;

namespace ZALRELIN.Common
{
    internal static partial class Loger
    {
        public static void WriteLine(string message, LogerLevel level)
        {
            // LogerLevel always returns Error (0x10), so a message passes only if all of its level
            // bits are in that mask; for example Info (4) & 0x10 is 0, which is not 4, so the
            // message is dropped.
            if ((LogerLevel & level) == level)
            {
                try
                {
                   
                    Trace.WriteLine(message);

                    Trace.Flush();
                   
                }
                catch (Exception)
                {

                }
            }
        }
        public static void Write(string message, LogerLevel level)
        {
                try
                {
                   
                    Trace.Write(message);

                    Trace.Flush();
                   
                }
                catch (Exception)
                {

                }
           
        }

       

        public static LogerLevel LogerLevel
        {
            get
            {
                return LogerLevel.Error;
               
            }
        }

        /// <summary>
        /// Writes "remarkText: message", or only the message when remarkText is null or empty, and
        /// adds the stack trace when needStack is set; this overload has no try/catch, so listener
        /// exceptions reach the caller.
        /// </summary>
        public static void WriteLine(Exception ex, bool needStack, string remarkText)
        {
            if (string.IsNullOrEmpty(remarkText))
                Trace.WriteLine(ex.Message);
            else
                Trace.WriteLine(remarkText + ": " + ex.Message);
            if (needStack)
            {
                Trace.WriteLine(ex.StackTrace);
            }
            Trace.Flush();
        }
    }
}

/*
 * Writes trace events to the console, one pipe-separated line per event: the local time, event
 * type, source, id and message. The format-argument overload builds the message, then passes it to
 * the message overload.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.Severity
{
    class PaneAttributeServerLayout : ConsoleTraceListener
    {
        public PaneAttributeServerLayout()
            : base()
        {
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // An id of 0 drops the id column, giving four fields instead of five.
            if (id == 0)
            {
                WriteLine(String.Format("{0} | {1} | {2} | {3}", ConfigTableServerLayout.EnablePane(eventCache.DateTime.ToLocalTime()), eventType, source, message));
            }
            else
            {
                WriteLine(String.Format("{0} | {1} | {2} | {3} | {4}", ConfigTableServerLayout.EnablePane(eventCache.DateTime.ToLocalTime()), eventType, source, id, message));
            }
            // Flushes after each line so console output appears before the call returns.
            Flush();
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Null args skip string.Format, so the format text is written unchanged and braces in
            // it are not parsed.
            if (args != null)
            {
                this.TraceEvent(eventCache, source, eventType, id, String.Format(format, args));
            }
            else
            {
                this.TraceEvent(eventCache, source, eventType, id, format);
            }
        }
    }
}

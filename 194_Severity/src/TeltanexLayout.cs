/*
 * A console trace listener that writes each event as one pipe-separated line: local time, event
 * type, source, id and message. The id is omitted when it is 0, and the output is flushed after
 * every line.
 */
namespace PRIRORA.Severity
{
    using System;
    using System.Diagnostics;

    internal class TeltanexLayout : ConsoleTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (id == 0)
            {
                this.WriteLine(string.Format("{0} | {1} | {2} | {3}", new object[] { TeltanexCollection.InsertLine(eventCache.DateTime.ToLocalTime()), eventType, source, message }));
            }
            else
            {
                this.WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", new object[] { TeltanexCollection.InsertLine(eventCache.DateTime.ToLocalTime()), eventType, source, id, message }));
            }
            this.Flush();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // When args is null, the format string is passed through unchanged as the message.
            // Otherwise it is formatted first and then routed through the message overload.
            if (args != null)
            {
                this.TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            }
            else
            {
                this.TraceEvent(eventCache, source, eventType, id, format);
            }
        }
    }
}

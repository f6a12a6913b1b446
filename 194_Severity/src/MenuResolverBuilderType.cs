/*
 * Writes each trace event to the console as one pipe-separated line of local time, event type,
 * source and message, adding the id before the message when it is nonzero. The formatted overload
 * expands its arguments and passes the result to the plain overload, so both share one layout, and
 * every event is flushed once written.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Customized ConsoleTraceListener to write the current time and file ID
    /// </summary>
    class MenuResolverBuilderType : ConsoleTraceListener
    {
        public MenuResolverBuilderType()
        {
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // An id of 0 drops the id column, so a line reads "time | Information | UserAction |
            // text" rather than "time | Information | UserAction | 42 | text".
            if (id == 0)
            {
                base.WriteLine(string.Format(
                    "{0} | {1} | {2} | {3}",
                    SeverityTimeFormatter.FormatTime(eventCache.DateTime.ToLocalTime()),  // Timestamp
                    eventType,  // Message type
                    source,  // File name
                    message
                    ));
            }
            else
            {
                base.WriteLine(string.Format(
                    "{0} | {1} | {2} | {3} | {4}",
                    SeverityTimeFormatter.FormatTime(eventCache.DateTime.ToLocalTime()),  // Timestamp
                    eventType,  // Message type
                    source,  // File name
                    id,  // Message hash ID
                    message
                    ));
            }
            Flush();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With null args the format text is passed through unexpanded, so braces in it are not
            // parsed.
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

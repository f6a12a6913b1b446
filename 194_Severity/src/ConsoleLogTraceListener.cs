/*
 * Writes each trace event to the console as one pipe-separated line of local time, event type,
 * source, optional id and message, and flushes after every line. The overload that takes a format
 * string formats the text first and then reuses the plain overload.
 */
using System.Diagnostics;

namespace PRIRORA.Severity
{
internal class ConsoleLogTraceListener : ConsoleTraceListener
{
    public ConsoleLogTraceListener()
    {
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        // The level set on the listener itself (TRACE SETCON) holds back the events below it.
        if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null)) return;
        // An id of 0 drops the id column. Warning, source UserAction, id 5 and message x gives
        // "time | Warning | UserAction | 5 | x"; the same event with id 0 gives "time | Warning |
        // UserAction | x".
        if (id == 0)
        {

            WriteLine(string.Format("{0} | {1} | {2} | {3}", LogTimeFormatter.Format(eventCache.DateTime.ToLocalTime()), eventType,
                source, message));
        }
        else
        {
            WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", LogTimeFormatter.Format(eventCache.DateTime.ToLocalTime()), eventType,
                source, id, message));
        }
        Flush();
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
    {
        if (args != null)
        {
            TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
        }
        else
        {
            TraceEvent(eventCache, source, eventType, id, format);
        }
    }
}
}

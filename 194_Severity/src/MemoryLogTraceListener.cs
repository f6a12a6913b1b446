/*
 * Formats trace events into pipe-separated lines and writes them to a MemoryStream the caller
 * supplies. It uses the same layout and id-0 rule as the console listener, and flushes after each
 * line so the text reaches the stream at once.
 */
using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
internal class MemoryLogTraceListener : TextWriterTraceListener
{
    public MemoryLogTraceListener(MemoryStream stream) : base(stream)
    {
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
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
        // A null args array skips string.Format, which throws on a null argument array, and the
        // format text is logged as it is.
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

/*
 * Writes trace events into a memory stream, one pipe-separated line per event: the local time,
 * event type, source, id and message. The overload taking format arguments builds the message
 * first and passes it to the message overload.
 */
using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
    class FunctionConverterServerLayout : TextWriterTraceListener
    {
        public FunctionConverterServerLayout(MemoryStream stream)
            : base(stream)
        {

        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // When the id is 0, the id column is left out, so the line has four fields instead of
            // five.
            if (id == 0)
            {
                WriteLine(string.Format("{0} | {1} | {2} | {3}", ConfigTableServerLayout.EnablePane(eventCache.DateTime.ToLocalTime()), eventType, source, message));
            }
            else
            {
                WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", ConfigTableServerLayout.EnablePane(eventCache.DateTime.ToLocalTime()), eventType, source, id, message));
            }
            // Flushes after every line so the stream already holds the entry when it is read.
            Flush();
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With null args the format text is written as given, so braces in it are not treated
            // as placeholders.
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

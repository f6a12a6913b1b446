/*
 * Writes each trace event as one pipe-separated line into a caller-supplied MemoryStream, using
 * the same layout as the console listener: local time, event type, source, a nonzero id, then
 * message. The formatted overload expands its arguments and forwards the text to the plain
 * overload.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Customized TextWriterTraceListener to write the current time and file ID
    /// </summary>
    class SelectionDesignerBuilderType : TextWriterTraceListener
    {
        /// <summary>
        /// The writer wraps the given stream, so lines accumulate in memory and the caller reads
        /// them back from that stream.
        /// </summary>
        public SelectionDesignerBuilderType(MemoryStream parentName)
            : base(parentName)
        { }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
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
            // Flushing after each line pushes the writer's buffered text into the stream, so its
            // contents are current whenever the caller reads it.
            Flush();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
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

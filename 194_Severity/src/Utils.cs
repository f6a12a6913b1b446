/*
 * Supplies trace listeners and helpers for the severity trace sources. ResourceLayout and
 * ConditionInfo lay out each event as pipe-separated fields: local timestamp from DisposeMenu,
 * event type, source, the id when it is nonzero, and the message. They flush after every line, one
 * writing to the console and one to a memory stream. OutlineFactory gets its output stream from
 * EmbeddedUtils in append mode. ViewConverter creates four shared SeverityTraceSource instances
 * once, in its static constructor, and exposes them through properties with private setters.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace PRIRORA.Severity
{
    internal class ResourceLayout : ConsoleTraceListener
    {
        public ResourceLayout()
        {
        }

        /// <summary>
        /// TraceEventCache.DateTime is in UTC, so it is converted to local time before formatting.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string message)
        {
            // Id 0 drops the id column: id 0 with message "started" gives "time | Information |
            // source | started", while id 7 gives "time | Information | source | 7 | started".
            if (id == 0)
                WriteLine(string.Format("{0} | {1} | {2} | {3}", eventCache.DateTime.ToLocalTime().DisposeMenu(),
                    eventType, source, message));
            else
                WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", eventCache.DateTime.ToLocalTime().DisposeMenu(),
                    eventType, source, id, message));
            Flush();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string format,
            params object[] args)
        {
            // When args is null the format string is written verbatim, so braces in it are not
            // parsed; otherwise string.Format expands it and the message overload does the layout.
            if (args != null)
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            else
                TraceEvent(eventCache, source, eventType, id, format);
        }
    }

    internal class ConditionInfo : TextWriterTraceListener
    {
        public ConditionInfo(MemoryStream stream) : base(stream)
        {
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string message)
        {
            if (id == 0)
                WriteLine(string.Format("{0} | {1} | {2} | {3}", eventCache.DateTime.ToLocalTime().DisposeMenu(),
                    eventType, source, message));
            else
                WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", eventCache.DateTime.ToLocalTime().DisposeMenu(),
                    eventType, source, id, message));
            // Flushing per event pushes the writer's buffered text into the MemoryStream right
            // away rather than leaving it in the writer.
            Flush();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string format,
            params object[] args)
        {
            if (args != null)
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            else
                TraceEvent(eventCache, source, eventType, id, format);
        }
    }

    public class OutlineFactory : TextWriterTraceListener
    {
        /// <summary>
        /// Passes PrintGroup the file name together with append mode, write-only access and read
        /// sharing, the same arguments a FileStream takes to keep existing content and let other
        /// readers open the file.
        /// </summary>
        public OutlineFactory(string fileName) : base(
            EmbeddedUtils.ReferenceList.PrintGroup(fileName, FileMode.Append, FileAccess.Write,
                FileShare.Read))
        {
        }
    }

    public static class DriveConverter
    {
        /// <summary>
        /// Formats DateTime values for trace messages
        /// </summary>
        /// <param name="value">The DateTime value</param>
        /// <returns>A formatted string representation of DateTime</returns>
        public static string DisposeMenu(this DateTime value)
        {
            // Colons are escaped so they stay literal rather than becoming the current culture's
            // time separator; HH is the 24-hour clock, so 2:05:09 in the afternoon prints as
            // 14:05:09.
            return value.ToString(@"yyyy-MM-dd HH\:mm\:ss");
        }
    }

    public static class ViewConverter
    {
        private static PRIRORA.Severity.SeverityTraceSource userActionTrace;

        /// <summary>
        /// Runs once before the first access to any ViewConverter member, so all four sources exist
        /// before any property is read; apart from their names, the two Always sources differ from
        /// the others only in the last constructor argument.
        /// </summary>
        static ViewConverter()
        {
            UserActionTrace = new PRIRORA.Severity.SeverityTraceSource("UserAction", SourceLevels.Information, true, true);
            SystemEventTrace = new PRIRORA.Severity.SeverityTraceSource("SystemEvent", SourceLevels.Information, true, true);
            UserActionAlwaysTrace = new PRIRORA.Severity.SeverityTraceSource("UserActionAlways", SourceLevels.Information, true, false);
            SystemEventAlwaysTrace = new PRIRORA.Severity.SeverityTraceSource("SystemEventAlways", SourceLevels.Information, true, false);
        }

        /// <summary>Trace source for tracing user actions.</summary>
        public static PRIRORA.Severity.SeverityTraceSource UserActionTrace
        {
            get { return userActionTrace; }
            private set { userActionTrace = value; }
        }

        private static PRIRORA.Severity.SeverityTraceSource systemEventTrace;

        /// <summary>Trace source to use for system events tracing.</summary>
        public static PRIRORA.Severity.SeverityTraceSource SystemEventTrace
        {
            get { return systemEventTrace; }
            private set { systemEventTrace = value; }
        }

        private static PRIRORA.Severity.SeverityTraceSource userActionAlwaysTrace;

        /// <summary>
        /// Trace source to use for user action tracing that is always written.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource UserActionAlwaysTrace
        {
            get { return userActionAlwaysTrace; }
            private set { userActionAlwaysTrace = value; }
        }

        private static PRIRORA.Severity.SeverityTraceSource systemEventAlwaysTrace;

        /// <summary>
        /// Trace source to use for system event tracing that is always written.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource SystemEventAlwaysTrace
        {
            get { return systemEventAlwaysTrace; }
            private set { systemEventAlwaysTrace = value; }
        }

        /// <summary>
        /// The body is empty, but calling it still runs the static constructor if it has not run
        /// yet, which creates the four sources.
        /// </summary>
        public static void OrderStore()
        {
        }
    }
}

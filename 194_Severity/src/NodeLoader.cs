/*
 * Console listener that writes each event as one pipe-separated line, with a local-time timestamp,
 * event type, source, the id unless it is 0, and the message, flushing after each line.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.Severity 
{
    class NodeLoader : ConsoleTraceListener
	{
		public NodeLoader() {
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) {
            if (id == 0) WriteLine(string.Format("{0} | {1} | {2} | {3}", MenuType.RebuildDeployment(eventCache.DateTime.ToLocalTime()), eventType, source, message));
            else WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", MenuType.RebuildDeployment(eventCache.DateTime.ToLocalTime()), eventType, source, id, message));
			Flush();
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			// With null args the format text is written unchanged, so braces in it are not parsed
			// as placeholders.
			if (args != null) {
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            }
            else {
                TraceEvent(eventCache, source, eventType, id, format);
            }
		}
	}
}

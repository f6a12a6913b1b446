/*
 * A memory-stream listener writes the same pipe-separated line format as the console listener.
 * Stream appends to a file on disk, and MenuType supplies the timestamp text used by both
 * line-formatting listeners.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
	class SelectionLoader : TextWriterTraceListener
    {
        public SelectionLoader(MemoryStream stream) : base(stream) {
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) {
		    if (id == 0) WriteLine(string.Format("{0} | {1} | {2} | {3}", MenuType.RebuildDeployment(eventCache.DateTime.ToLocalTime()), eventType, source, message));
		    else WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}", MenuType.RebuildDeployment(eventCache.DateTime.ToLocalTime()), eventType, source, id, message));
			// Flushing each line makes it visible in the caller's stream right away.
			Flush();
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			// A null args array skips string.Format, so a message containing braces is written as
			// given.
			if (args != null) {
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            }
            else {
                TraceEvent(eventCache, source, eventType, id, format);
            }
		}
	}

	public class Stream : TextWriterTraceListener
	{
		/// <summary>
		/// Opens with FileShare.Read so other processes can read the log while it is being written;
		/// Append writes after any existing content.
		/// </summary>
		public Stream(string path) : base(EmbeddedUtils.OutlineSite.OrderSymbol(path, FileMode.Append, FileAccess.Write, FileShare.Read)) {
		}
	}

	public static class MenuType
	{
		public static string RebuildDeployment(DateTime time) {
			// The escaped colons are always written as colons, whatever time separator the culture
			// uses, and HH gives a 24-hour clock.
			return time.ToString(@"yyyy-MM-dd HH\:mm\:ss");
		}
	}
}

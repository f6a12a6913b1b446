/*
 * Base for disposable device parts that write trace events through an optional tracing context.
 * Dispose clears that context, after which the name reads "DISPOSED" and tracing does nothing.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class AddinResolver : IDisposable
	{
		private FileFactory tracingContext;

		protected internal FileFactory TracingContext
		{
			get { return tracingContext; }
			internal set { tracingContext = value; }
		}

		protected string ConnectPane
		{
			get
			{
				FileFactory context = TracingContext;
				return context != null ? context.Name : "DISPOSED";
			}
		}

		protected void AttachDisk(TraceEventType eventType, string format, params object[] args)
		{
			FileFactory context = TracingContext;
			if (context != null)
			{
				TraceSource traceSource = context.TraceSource;
				if (traceSource != null)
				{
					// Braces in the name are doubled, so a name such as "A{0}" is written
					// literally instead of being read as a format item.
					traceSource.TraceEvent(eventType, 0, ConnectPane.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
				}
			}
		}

		public void Dispose()
		{
			UnregisterPane(true);
		}

		protected virtual void UnregisterPane(bool disposing)
		{
			if (disposing)
			{
				TracingContext = null;
			}
		}
	}
}

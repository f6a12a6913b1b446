/*
 * Base for disposable objects that write trace events through a tracing context, and disposal
 * clears that context so later traces are dropped.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    abstract class TracedDisposable : IDisposable
    {
        private PluginLayout tracingContext;
		protected TracedDisposable()
		{
		}
		protected internal PluginLayout TracingContext
		{
			get { return tracingContext; }
            internal set { tracingContext = value; }
		}
		protected string TraceName
		{
			get
			{
				var connection = TracingContext;
				return connection == null ? "DISPOSED" : connection.Name;
			}
		}
		protected void WriteTrace( TraceEventType eventType,string format,params object[] args)
		{
			var connection = TracingContext;
			if (connection == null)
				return;
			var traceSource = connection.TraceSource;
			if (traceSource != null)
                traceSource.TraceEvent(eventType, 0, TraceName.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
		}
		public void Dispose()
		{
			Dispose ( true );
		}
		/// <summary>
		/// Subclasses clear their own state and then call this base from finally.
		/// </summary>
		protected virtual void Dispose ( bool disposing )
		{
            if (disposing)
				TracingContext = null;
		}
    }
}

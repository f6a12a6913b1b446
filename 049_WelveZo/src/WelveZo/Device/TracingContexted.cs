using System;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Base class for <see cref="IDisposable"/>s which have a <see cref="ContextCollection"/>, and
	/// assists derived classes in tracing events.
	/// </summary>
	internal abstract class TracingContexted : IDisposable
	{
		private ContextCollection tracingContext;
        protected TracingContexted() { }

		protected internal ContextCollection TracingContext
		{
            get { return tracingContext; }
            internal set { tracingContext = value; }
		}

		protected string TraceName
		{
			get
			{
				var context = TracingContext;
				// A disposed instance has no context, so its name reads as "DISPOSED".
				return context == null ? "DISPOSED" : context.Name;
			}
		}

		/// <summary>
		/// Traces an event through the <see cref="ContextCollection.TraceSource"/>, and prefixes
		/// the message with the name of the tracing context of this instance.
		/// </summary>
		protected void TraceEvent(TraceEventType eventType, string format, params object[] args)
		{
			var context = TracingContext;
			// Tracing after disposal or before a context is set is silently dropped.
			if (context == null) return;
			var traceSource = context.TraceSource;
			if (null != traceSource)
				traceSource.TraceEvent(eventType, 0, this.TraceName.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) TracingContext = null;
		}

		#endregion
	}
}

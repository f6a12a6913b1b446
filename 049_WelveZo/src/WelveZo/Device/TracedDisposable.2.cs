/*
 * Base for disposables that write trace events through a tracing context. Disposing with true
 * drops the context, after which Trace does nothing and TraceName reads DISPOSED.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    internal abstract class TracedDisposable : IDisposable
    {
        private ControlEventArgs context;

        protected TracedDisposable()
        {
        }

        protected internal ControlEventArgs TracingContext
        {
            get { return context; }
            internal set { context = value; }
        }

        protected string TraceName
        {
            get
            {
                ControlEventArgs tracingContext = TracingContext;
                if (tracingContext == null)
                    return "DISPOSED";
                return tracingContext.Name;
            }
        }

        protected void Trace(TraceEventType eventType, string format, params object[] args)
        {
            ControlEventArgs tracingContext = TracingContext;
            if (tracingContext == null)
                return;
            TraceSource traceSource = tracingContext.TraceSource;
            if (traceSource != null)
            {
                // The name is placed in front of a composite format string, so its braces are
                // doubled. A name like dev{1} becomes dev{{1}} and prints literally instead of
                // being read as a placeholder.
                traceSource.TraceEvent(eventType, 0, TraceName.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Overrides should call this base method, as ComponentRegistry does in a finally block, or
        /// the context is kept after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                TracingContext = null;
            }
        }
    }
}

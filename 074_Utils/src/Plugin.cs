using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provides tracing methods used by components that need rotating log files.
    /// </summary>
    public abstract class Plugin : MemoryHelper
    {
        private string parentLine;
        private TraceSource traceSource;

        /// <summary>
        /// Path of the file subject to the file rotation event.
        /// </summary>
        public string FilePath
        {
            get { return parentLine; }
            protected set { parentLine = value; }
        }
        /// <summary>
        /// Trace source the event will be traced on.
        /// If <see langword="null" />, no events will be traced.
        /// </summary>
        public TraceSource TraceSource
        {
            get { return traceSource; }
            set { traceSource = value; }
        }
        /// <summary>
        /// Traces a file rotation event if <see cref="TraceSource" /> is not <see langword="null" />.
        /// </summary>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="value">Trace data.</param>
        /// <param name="args">An object array containing zero or more objects to format.</param>
        protected void SaveIcon(TraceEventType eventType, string value, params object[] args)
        {
            // The property is copied to a local once, so a concurrent set to null between the
            // check and the call cannot cause a NullReferenceException.
            TraceSource traceSource = TraceSource;
            if (traceSource == null)
                return;

            traceSource.TraceEvent(eventType, 0, value, args);
        }

        /// <summary>
        /// Releases the resources used by this object.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.
        /// </param>
        protected override void DetachMenuItem(bool disposing)
        {
            // The base release runs in finally so that it happens even if the work above throws.
            try
            {
                if (disposing)
                {
                    // After disposal SaveIcon does nothing, because it skips tracing when
                    // TraceSource is null.
                    TraceSource = null;
                }
            }
            finally
            {
                base.DetachMenuItem(disposing);
            }
        }
    }
}

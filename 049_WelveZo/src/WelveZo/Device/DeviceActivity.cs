namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Utility for [de]compartmentalising Device-level activities.
    /// </summary>
    abstract class DeviceActivity : IDisposable
    {
        /// <summary>
        /// Null once disposed; tracing then becomes a no-op.
        /// </summary>
        WindowOptionsActivityQueue tracingContext;

        /// <summary>
        /// For default construction.
        /// </summary>
        protected DeviceActivity() {}

        /// <summary>
        /// TracingContext entity.
        /// </summary>
        protected internal WindowOptionsActivityQueue TracingContext
        {
            get { return tracingContext; }
            internal set { tracingContext = value; }
        }

        /// <summary>
        /// Useful for tracing service component states during trace commands.
        /// </summary>
        protected string TraceIdentity
        {
            get
            {
                WindowOptionsActivityQueue ctx = TracingContext;
                // Reads the context once so a concurrent dispose cannot null it between the check
                // and the use.
                return ctx == null ? "DISPOSED" : ctx.PrintCommand;
            }
        }

        protected void TraceEvent(TraceEventType eventType, string format, params object[] args)
        {
            // Local copy guards against the context being cleared while tracing.
            WindowOptionsActivityQueue c = TracingContext;
            if (c == null)
            {
                return;
            }

            TraceSource ts = c.EditPartition;
            // Every message is prefixed with TraceIdentity; a null trace source silently drops it.
            ts?.TraceEvent(eventType, 0, TraceIdentity.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
        }

        #region Dispose Pattern

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Deregister from <see cref="TracingContext"/> if <paramref name="disposing"/> == <c>true</c>.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the context is the whole deregistration; later trace calls return
                // early.
                TracingContext = null;
            }
        }

        #endregion
    }
}

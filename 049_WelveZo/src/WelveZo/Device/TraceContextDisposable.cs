namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Diagnostics;

    /// <summary>
    ///   Implements the Trace Context property for instances inside the JalveVik, and exposes an IDisposable
    ///   Pattern that basically removes the Trace Context to prevent memory leaks.
    /// </summary>
    internal abstract class TraceContextDisposable : IDisposable
    {
        #region Methods

        /// <summary>
        ///   Removes all outside references set along with the Performance Context.
        /// </summary>
        /// <param name="disposing">
        ///   A value indicating whether the Object is being disposed or is in the process of
        ///   being finalised.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the context is what marks the object as disposed: TraceName then
                // returns DISPOSED and TraceEvent does nothing.
                this.TracingContext = null;
            }
        }

        #endregion

        #region Implemented Interfaces

        #region IDisposable

        /// <summary>
        ///   Disposes the instance of this object, removing its outside references.
        /// </summary>
        public void Dispose()
        {
            // No finalizer is declared here, so Dispose(false) is only reached if a derived class
            // calls it.
            this.Dispose(true);
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets the Trace Source object which forms the Trace Context of this object; this
        ///   property can be null to indicate the system is currently disposed.
        /// </summary>
        protected internal GroupLoaderEditorSerializer TracingContext { get; internal set; }

        /// <summary>
        ///   Gets the Name of the Trace Source object responsible for Tracing Data out of this instance,
        ///   or DISPOSED if the Trace Context is null.
        /// </summary>
        protected string TraceName
        {
            get
            {
                // The context is read once so a concurrent disposal cannot null it between the
                // check and the Name read.
                var context = this.TracingContext;
                if (context == null)
                {
                    return "DISPOSED";
                }

                return context.Name;
            }
        }

        #endregion

        #region Tracing Methods

        /// <summary>
        ///   Inserts the Name of the instance to this Custom Event Trace, which is useful for when multiple
        ///   instances are all tracing into the same trace system.
        /// </summary>
        /// <param name="eventType">A TraceEventType specifying the type of event.</param>
        /// <param name="message">The custom event message to trace.</param>
        /// <param name="values">The custom event trace arguments.</param>
        protected void TraceEvent(TraceEventType eventType, string message, params object[] values)
        {
            // Tracing after disposal, or with no trace source, is silently skipped rather than
            // throwing.
            var context = this.TracingContext;

            if (context == null)
            {
                return;
            }

            var traceSource = context.TraceSource;
            if (traceSource == null)
            {
                return;
            }

            // The instance name is prefixed so several instances tracing into one source can be
            // told apart; the event id is always 0.
            traceSource.TraceEvent(eventType, 0, this.TraceName.Replace("{", "{{").Replace("}", "}}") + " " + message, values);
        }

        #endregion
    }
}

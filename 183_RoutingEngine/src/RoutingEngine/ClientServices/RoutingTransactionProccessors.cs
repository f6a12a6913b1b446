namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.Utils;

    /// <summary>
    /// The base class from which operation-level event batches of a certain type can be processed.
    /// </summary>
    internal abstract class SolutionManagerServerLayout : StubInfoServerLayout
    {
        /// <summary>
        /// Taken from the session once in the constructor, so it keeps working after Session is
        /// cleared on dispose.
        /// </summary>
        private TraceSource traceSource;

        private AddinTokenServerLayout session;

        /// <summary>
        /// Processes an enumeration of deferred semantic model events.
        /// </summary>
        /// <param name="events">
        /// The events to be processed.
        /// </param>
        public abstract void TestDevice(IEnumerable<object> events);

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionManagerServerLayout"/> class.
        /// </summary>
        /// <param name="session">
        /// The <see cref="AddinTokenServerLayout"/> for which this batch process is being created.
        /// </param>
        protected SolutionManagerServerLayout(AddinTokenServerLayout session)
        {
            // Every processor needs a non-null session here, because CleanAssistant is read from
            // it at once.
            this.Session = session;
            this.traceSource = session.CleanAssistant;
        }

        /// <summary>
        /// Gets the <see cref="AddinTokenServerLayout"/> for which the current <see cref="SolutionManagerServerLayout"/> is
        /// active.
        /// </summary>
        public AddinTokenServerLayout Session
        {
            get
            {
                return this.session;
            }

            private set
            {
                this.session = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="TraceSource"/> of the session for this <see cref="SolutionManagerServerLayout"/>.
        /// </summary>
        internal TraceSource syncObjectList
        {
            get
            {
                return this.traceSource;
            }
        }

        /// <summary>
        /// Gets the type name of the current <see cref="SolutionManagerServerLayout"/> instance (assumes
        /// sealed).
        /// </summary>
        protected string FormatBitmap
        {
            get
            {
                // If a subclass is ever subclassed again, the most derived name is logged.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Clears the <see cref="SolutionManagerServerLayout.Session"/> property of the current <see cref="SolutionManagerServerLayout"/> when the disposing
        /// flag is enabled.
        /// </summary>
        /// <param name="disposing">
        /// The flag indicating that this <see cref="StubInfoServerLayout"/> is no longer in service and should no longer be
        /// invoked.
        /// </param>
        protected override void ConnectProject(bool disposing)
        {
            try
            {
                // Clearing Session on dispose stops later processing from reaching a closed
                // client; TestDevice after this would fail on a null session.
                if (disposing)
                {
                    this.Session = null;
                }
            }
            finally 
            {
                // The base cleanup runs even if clearing the session throws.
                base.ConnectProject(disposing);
            }
        }
    }

    /// <summary>
    /// The base <see cref="SolutionManagerServerLayout"/> implementation for processing arrays of events of one type.
    /// </summary>
    /// <typeparam name="TEvent">
    /// The type of event the current <see cref="SolutionManagerServerLayout"/> implementation is
    /// focused on.
    /// </typeparam>
    internal abstract class LineServiceServerLayout<TEvent> : SolutionManagerServerLayout
    {
        /// <inheritdoc />
        protected LineServiceServerLayout(AddinTokenServerLayout session)
            : base(session)
        {
        }

        /// <inheritdoc />
        public override void TestDevice(IEnumerable<object> events)
        {
            // A mixed batch is filtered down to this processor's event type; events of other types
            // are left for other processors.
            TEvent[] matching = events.OfType<TEvent>().ToArray();
            if (matching.Length > 0)
            {
                // An empty match skips processing, so no start and stop trace pair is written for
                // batches with nothing of this type.
                this.JoinContext(matching);
            }
        }

        /// <summary>
        /// Processes an array of events of type <typeparamref name="TEvent"/>.
        /// </summary>
        /// <param name="events">
        /// The array of events to be processed in this method.
        /// </param>
        protected abstract void JoinContext(TEvent[] events);
    }
}

namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Encapsulates logic for responding to a batch of pending network and session events responsible
    /// for updating a specified <see cref="QuerySession"/>.
    /// </summary>
    internal abstract class QuerySessionUpdater : DisposableObject
    {
        /// <summary>
        /// May be null: the IndependentQuerySessionUpdater and NonRetrievingQuerySessionUpdater
        /// constructors pass null.
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// Creates the instance to be extended by inheritors.
        /// </summary>
        /// <param name="traceSource">The <see cref="TraceSource"/>.</param>
        protected QuerySessionUpdater(TraceSource traceSource)
        {
            this.traceSource = traceSource;
        }

        /// <summary>
        /// Processes the specified batch of network and session events, updating the specified session as appropriate.
        /// </summary>
        /// <param name="updates">
        /// The network or session events that have been batched to be processed by this hander.
        /// </param>
        /// <param name="session">
        /// The <see cref="QuerySession"/> to be updated.
        /// </param>
        public abstract void ProcessUpdates(IEnumerable<object> updates, QuerySession session);

        /// <summary>
        /// May be null for updaters built with a null trace source, so callers must check before
        /// tracing.
        /// </summary>
        internal TraceSource TraceSource => this.traceSource;

        /// <summary>
        /// The runtime type name, so each subclass reports its own name without overriding.
        /// </summary>
        protected string UpdaterName => this.GetType().Name;
    }
}

namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

    /// <summary>
    /// Base class for <see cref="QuerySession"/> updaters that are dependent on a particular kind of
    /// network or session event that share a common signature.
    /// </summary>
    /// <typeparam name="TEvent">
    /// The type of event on which the updater is dependent.
    /// </typeparam>
    internal abstract class EventQuerySessionUpdater<TEvent> : QuerySessionUpdater
    {
        protected EventQuerySessionUpdater(TraceSource traceSource)
            : base(traceSource)
        {
        }

        public override void ProcessUpdates(IEnumerable<object> updates, QuerySession session)
        {
            // Filters a mixed batch down to this updater's event type; other entries are silently
            // skipped, and their order is kept.
            var events = updates.OfType<TEvent>().ToArray();
            // ApplyUpdates is never called with an empty array, so subclasses need not handle zero
            // events.
            if (events.Length != 0)
            {
                this.ApplyUpdates(events, session);
            }
        }

        /// <summary>
        /// Updates the specified <see cref="QuerySession"/>.
        /// </summary>
        /// <param name="events">
        /// Network or session events to be used to update the <see cref="QuerySession"/>.
        /// </param>
        /// <param name="session">
        /// <see cref="QuerySession"/> to be updated.
        /// </param>
        protected abstract void ApplyUpdates(TEvent[] events, QuerySession session);
    }
}

using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Base class for <see cref="QuerySession"/> updaters that are dependent on a
    /// network or session event that does not require retrieval of the affected resources.
    /// </summary>
    /// <typeparam name="TEvent">
    /// The type of event to be used to update the <see cref="QuerySession"/>.
    /// </typeparam>
    internal abstract class NonRetrievingQuerySessionUpdater<TEvent> : EventQuerySessionUpdater<TEvent>
    {
        /// <summary>
        /// Creates a new instance of <see cref="NonRetrievingQuerySessionUpdater{TEvent}" />.
        /// </summary>
        protected NonRetrievingQuerySessionUpdater()
            : base(null)
        {
        }

        /// <summary>
        /// Left empty here, so a subclass that does not override this ignores all events of its
        /// type.
        /// </summary>
        protected override void ApplyUpdates(TEvent[] events, QuerySession session)
        {
        }
    }
}

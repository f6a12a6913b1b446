namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

    /// <summary>
    /// Base class for <see cref="QuerySession"/> updaters that lack dependencies.
    /// </summary>
    internal abstract class IndependentQuerySessionUpdater : QuerySessionUpdater
    {
        /// <summary>
        /// Creates a new instance of <see cref="IndependentQuerySessionUpdater"/>.
        /// </summary>
        protected IndependentQuerySessionUpdater()
            : base(null)
        {
        }

        /// <summary>
        /// Updates the specified <see cref="QuerySession"/>.
        /// </summary>
        /// <param name="updates">
        /// Parameter is ignored.
        /// </param>
        /// <param name="session">
        /// Parameter is ignored.
        /// </param>
        public override void ProcessUpdates(IEnumerable<object> updates, QuerySession session)
        {
        }
    }
}

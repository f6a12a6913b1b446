using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Base for event handlers that respond to events on <see cref="RoutingServer" />.
    /// </summary>
    internal abstract class RoutingServerUpdatesProcessor : UpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        protected RoutingServerUpdatesProcessor()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.SkipsClaimedUpdates" />
        /// </summary>
        public override bool SkipsClaimedUpdates
        {
            // Route processors run even after a claim, because each made or unmade run must reach
            // the handler.
            get { return false; }
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.Process" />
        /// </summary>
        public override bool Process(IEnumerable<object> updates, IHandlesUpdates handler)
        {
            // Needs the routing handler interface; any other handler is asserted against and
            // treated as handled.
            var routingHandler = handler as IHandlesRoutingServerUpdates;
            if (routingHandler != null)
            {
                return Process(updates, routingHandler);
            }

            PriroraAssert.Fail("updatesHandler should be of type IHandlesRoutingServerUpdates for RoutingServerUpdatesProcessor");
            return false;
        }

        /// <summary>
        /// Handles a given set of <see cref="RoutingServer" /> updates.
        /// </summary>
        /// <param name="updates">Routing server updates to handle.</param>
        /// <param name="handler">Handles updates.</param>
        /// <returns>
        /// Whether updates remain to be processed by further processors (i.e. false if all updates have been handled)
        /// </returns>
        protected abstract bool Process(IEnumerable<object> updates, IHandlesRoutingServerUpdates handler);
    }
}

/*
 * Narrows the general handler to IHandlesRoutingServerUpdates and forwards each run of route
 * events to the typed abstract Process overload that the route processors implement.
 */
using System.Collections.Generic;

using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Provides specialization of UpdatesProcessor specifically relating to routing manager.
    /// </summary>
    internal abstract class RoutingServerUpdatesProcessor : UpdatesProcessor
    {
        /// <summary>
        /// False means route runs are never skipped, even after an earlier run in the batch
        /// returned true, so no made or unmade route is lost.
        /// </summary>
        public override bool CanBeSkipped { get { return false; } }

        protected abstract bool Process(
            IEnumerable<object> updateArgs,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesRoutingServerUpdates updatesHandler);

        public override bool Process(
            IEnumerable<object> updateArgs, IHandlesUpdates updatesHandler)
        {
            var routingServerUpdatesHandler = updatesHandler as IHandlesRoutingServerUpdates;

            if (routingServerUpdatesHandler != null)
            {
                return Process(updateArgs, routingServerUpdatesHandler);
            }

            // Any other handler type fails the assertion, and the run is reported as not handled.
            PriroraAssert.Fail("updatesHandler should be of type IHandlesRoutingServerUpdates for RoutingServerUpdatesProcessor");
            return false;
        }
    }
}

/*
 * Narrows the general handler to IHandlesDomainManagerUpdates and forwards the run to the typed
 * abstract Process overload that each domain processor implements.
 */
using System.Collections.Generic;

using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Provides specialization of UpdatesProcessor specifically relating to domain management.
    /// </summary>
    internal abstract class DomainManagerUpdatesProcessor : UpdatesProcessor
    {
        /// <summary>
        /// True lets ProcessUpdates skip every domain processor once an earlier run in the same
        /// batch has returned true.
        /// </summary>
        public override bool CanBeSkipped { get { return true; } }

        protected abstract bool Process(
            System.Collections.Generic.IEnumerable<object> updateArgs,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesDomainManagerUpdates updatesHandler);

        public override bool Process(
            IEnumerable<object> updateArgs, IHandlesUpdates updatesHandler)
        {
            var domainManagerUpdatesHandler = updatesHandler as IHandlesDomainManagerUpdates;

            if (domainManagerUpdatesHandler != null)
            {
                return Process(updateArgs, domainManagerUpdatesHandler);
            }

            // A handler of any other type fails the assertion, and the run counts as not handled.
            PriroraAssert.Fail("updatesHandler should be of type IHandlesDomainManagerUpdates for DomainManagerUpdatesProcessor");
            return false;
        }
    }
}

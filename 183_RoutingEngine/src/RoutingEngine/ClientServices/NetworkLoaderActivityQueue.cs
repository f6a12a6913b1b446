using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Base for event handlers that respond to events on <see cref="DomainManager" />.
    /// </summary>
    internal abstract class DomainManagerUpdatesProcessor : UpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        protected DomainManagerUpdatesProcessor()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.SkipsClaimedUpdates" />
        /// </summary>
        public override bool SkipsClaimedUpdates
        {
            // Domain processors are skipped once an earlier processor in the same batch has
            // claimed the updates.
            get { return true; }
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.Process" />
        /// </summary>
        public override bool Process(IEnumerable<object> updates, IHandlesUpdates handler)
        {
            // Domain processors need the domain handler interface; any other handler is asserted
            // against and treated as handled, returning false.
            var domainHandler = handler as IHandlesDomainManagerUpdates;
            if (domainHandler != null)
            {
                return Process(updates, domainHandler);
            }

            PriroraAssert.Fail("updatesHandler should be of type IHandlesDomainManagerUpdates for DomainManagerUpdatesProcessor");
            return false;
        }

        /// <summary>
        /// Handles a given set of <see cref="DomainManager" /> updates.
        /// </summary>
        /// <param name="updates">Domain manager updates to handle.</param>
        /// <param name="handler">Handles updates.</param>
        /// <returns>
        /// Whether updates remain to be processed by further processors (i.e. false if all updates have been handled)
        /// </returns>
        protected abstract bool Process(IEnumerable<object> updates, IHandlesDomainManagerUpdates handler);
    }
}

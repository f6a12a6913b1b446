/*
 * Handles runs of domain network status events from the domain batch by handing all of them to the
 * handler together.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// <see cref="NetManager.Domains" />.<see cref="DomainManager.DomainNetworkStatusChanged" />
    /// </summary>
    internal sealed class DomainStatusUpdatesProcessor : DomainManagerUpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public DomainStatusUpdatesProcessor()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.CanProcess" />
        /// </summary>
        public override bool CanProcess(Type updateType)
        {
            // Exact type comparison, as ProcessUpdates groups runs by each update's runtime type.
            return updateType == typeof (NetworkStatusEventArgs<Address>);
        }

        /// <summary><see cref="DomainManagerUpdatesProcessor.Process(System.Collections.Generic.IEnumerable{object},IHandlesDomainManagerUpdates)" /></summary>
        protected override bool Process(IEnumerable<object> updates, IHandlesDomainManagerUpdates handler)
        {
            var changes = new List<NetworkStatusEventArgs<Address>>();
            foreach (var update in updates)
            {
                var args = update as NetworkStatusEventArgs<Address>;
                if (args != null)
                {
                    changes.Add(args);
                }
            }

            // The handler gets the whole run as one list, in the order the events were queued.
            handler.HandleDomainStatusChanged(changes);

            // false never sets claimed. This processor itself is still skipped once another
            // processor has claimed the batch, because its base reports SkipsClaimedUpdates.
            return false;
        }
    }
}

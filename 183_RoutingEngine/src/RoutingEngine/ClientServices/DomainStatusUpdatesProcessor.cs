/*
 * Gathers the network status events of one run into a list and reports them together through
 * HandleDomainStatusChanged, with one call per run.
 */
using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Handles changes of domain network status.
    /// Data consumer is the domain manager updates handler.
    /// </summary>
    internal sealed class DomainStatusUpdatesProcessor : DomainManagerUpdatesProcessor
    {
        #region UpdatesProcessor overrides

        public override bool CanProcess(Type type)
        {
            return (type == typeof(NetworkStatusEventArgs<Address>));
        }

        protected override bool Process(
            IEnumerable<object> updateArgs,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesDomainManagerUpdates updatesHandler)
        {
            var domainDataUpdates = new List<NetworkStatusEventArgs<Address>>();
            foreach (var updateArg in updateArgs)
            {
                // Items of any other type are skipped; because the run was grouped by exact type,
                // none are expected.
                if ((updateArg as NetworkStatusEventArgs<Address>) is NetworkStatusEventArgs<Address> domainStatusArg)
                {
                    domainDataUpdates.Add(domainStatusArg);
                }
            }

            updatesHandler.HandleDomainStatusChanged(domainDataUpdates);

            // Returning false never marks the batch as handled, so this processor does not cause
            // later skippable runs to be skipped.
            return false;
        }

        #endregion
    }
}

/*
 * Gathers the name change events of one run into a list and reports them to the handler in a
 * single HandleDomainNamesChanged call.
 */
using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Handles changes of domain names.
    /// Data consumer is the domain manager updates handler.
    /// </summary>
    internal sealed class DomainNameUpdatesProcessor : DomainManagerUpdatesProcessor
    {
        #region UpdatesProcessor overrides

        public override bool CanProcess(Type type)
        {
            return (type == typeof (NameChangedEventArgs<Address>));
        }

        protected override bool Process(
            IEnumerable<object> updateArgs,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesDomainManagerUpdates updatesHandler)
        {
            var domainDataUpdates = new List<NameChangedEventArgs<Address>>();
            foreach (var updateArg in updateArgs)
            {
                // Runs are grouped by exact runtime type, so each item should pass this test;
                // anything else is skipped rather than cast.
                if ((updateArg as NameChangedEventArgs<Address>) is NameChangedEventArgs<Address> domainNameArg)
                {
                    domainDataUpdates.Add(domainNameArg);
                }
            }

            updatesHandler.HandleDomainNamesChanged(domainDataUpdates);

            // False leaves the batch's handled flag as it was, so later skippable runs in the same
            // batch are still processed.
            return false;
        }

		#endregion
    }
}

/*
 * Lists every source domain known to the domains manager's redirector as a query result already
 * marked routable. The list is built lazily by an iterator, so the domains are read only when the
 * caller enumerates it. Results can then be passed to the base class's
 * AllocateCommandAndTestStream, which reorders them and resets routability where a domain cannot
 * be resolved.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
    public class FunctionLayoutRegistryTree : AssistantEditorRegistryTree
    {
        public FunctionLayoutRegistryTree(DomainInvokerRegistryTree subjectIds) :
            base(subjectIds)
        {
            
        }

        /// <summary>
        /// Executes the query for outlined routings asynchronously.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> that iterates through routings alongside their <see cref="PRIRORA.SolraLor.Address"/>ability states.</returns>
        public override IEnumerable<RoutingQueryResult> DeleteToolboxAndTestStream()
        {
            foreach (var domain in ConnectImageAndTestStream.Domains)
            {
                // Only consider source domains
                if (!domain.IsSource)
                {
                    continue;
                }

                yield return CreateRoutableResult(domain);
            }
        }

        private static RoutingQueryResult CreateRoutableResult(Domain domain)
        {
            var result = PaneSettingsRegistryTree.DetachBookmark(domain, null);
            // Routability is set to true without any check, and the base class's
            // LoadProcessAndTestStream may later reset it.
            result.SubjectIsRoutable = true;
            return result;
        }


        private Address GetFilteredEndAddress(Route route)
        {
            // An Out filter style selects the route's destination end, and any other style selects
            // the source end.
            return Filters.DisconnectGroupAndTestStream == RoutingAssignerArgs.IoStyle.Out ?
                route.Destination.Address :
                route.Source.Address;
        }

        private IEnumerable<Route> GetMatchingRoutes(Domain domain)
        {
            // Collect all routings matching the given filter
            return ConnectionTypeRegistryTree.JoinAspect(RoutingContext, domain, Filters.DisconnectGroupAndTestStream);
        }

        private static Address Identity(Address address)
        {
            return address;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    public abstract class AssistantEditorRegistryTree : OutlineContextStubLoader
    {
        /// <summary>
        /// Delegate that constructs an instance of <see cref="AssistantEditorRegistryTree"/>.
        /// </summary>
        /// <param name="subjectDomains"><see cref="Domain"/> pair from which routings are to be retrieved</param>
        /// <param name="subjectsIoStyle"><see cref="Router"/> IOStyle to be assigned to the retrieved routings</param>
        /// <returns>A new instance of a <see cref="AssistantEditorRegistryTree"/>
        /// initialised according to the given <see cref="Domain"/> pair and IOStyle.</returns>
        public delegate AssistantEditorRegistryTree TeltanexQueueRegistryTree(GroupResolverRegistryTree subjectDomains, RoutingAssignerArgs.IoStyle subjectsIoStyle);

        /// <summary>
        /// Initialises a new instance of the <see cref="AssistantEditorRegistryTree"/> class.
        /// </summary>
        /// <param name="subjectIds">IDs of source/destination <see cref="Io"/>(s)</param>
        protected AssistantEditorRegistryTree(DomainInvokerRegistryTree subjectIds)
        {
            // Filters is built from subjectIds before anything else is assigned; Dispose later
            // disposes it, so this instance owns it.
            Filters = MenuItemInfoRegistryTree.UnregisterEditor(subjectIds);

            Subjects = subjectIds;
            // The repository and its domains manager are captured once here, so later queries see
            // this context even if the router's repository changes.
            RoutingContext = Router.QuoteSymbol;
            DomainsManager = RoutingContext.NavigateSolution.Domains;
        }

        /// <summary>
        /// Gets the IDs of Domains to query for a routing.
        /// </summary>
        public DomainInvokerRegistryTree Subjects { get; private set; }

        /// <summary>
        /// Gets the parameters of the query to execute.
        /// </summary>
        public AssemblyRegistryTree Filters { get; private set; }

        /// <summary>
        /// Gets or sets the grouping mode.
        /// </summary>
        public GroupingMode GroupingMode { get; set; }

        /// <summary>
        /// Gets the data repository in which to execute the query.
        /// </summary>
        protected TeltanexFactoryRegistryTree RoutingContext { get; private set; }

        /// <summary>
        /// Gets the managed working set of Domains in which to execute the query.
        /// </summary>
        protected DomainsManager DomainsManager { get; private set; }

        /// <summary>
        /// Gets the resolver of Addresses of Redirectables and non-Components to their redirected Components.
        /// </summary>
        protected IRedirectsDomains ConnectImageAndTestStream { get { return DomainsManager.Redirector; } }

        /// <summary>
        /// Executes the query for outlined routings.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> that iterates through the query results.</returns>
        public abstract IEnumerable<RoutingQueryResult> DeleteToolboxAndTestStream();

        /// <summary>
        /// Executes the query for outlined routings asynchronously.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> that iterates through routings alongside their <see cref="Address"/>ability states.</returns>
        public virtual IEnumerable<RoutingQueryResult> AllocateCommandAndTestStream(Route route, IEnumerable<RoutingQueryResult> results)
        {
            // Source owner comes first and destination second, so after grouping by Info the
            // source-domain result sorts ahead of the destination one; ids in neither side get
            // index -1 and sort first.
            var subjectDomainIds = new[] {route.Source.DataOwnerId, route.Destination.DataOwnerId};

            // Iterate through requested routings...
            foreach (var item in results.OrderBy(query => query.Info)
                .ThenBy(query => Array.IndexOf(subjectDomainIds, query.DomainId)))
            {
                // Resolve the domains referenced by the Route...
                if (!LoadProcessAndTestStream(item))
                {
                    // Flag the state of the requested routing as unresolvable.
                    item.ResetRoutability();
                    // Unresolvable results are reset but not yielded, so callers only ever receive
                    // items whose domain was found.
                    continue;
                }

                // Flag the state of the requested routing as "resolved".
                yield return item;
            }
        }

        /// <summary>
        /// Based on a given query result calculates additional information about an
        /// e-text <see cref="Route"/>:
        /// whether it is routed or summable, and if so what are the sums, portions thereof etc.
        /// </summary>
        /// <param name="queryResult">The <see cref="RoutingQueryResult"/> to be updated</param>
        /// <returns>True if the address is found in the registry and the domains can be retrieved; false otherwise</returns>
        protected bool LoadProcessAndTestStream(RoutingQueryResult queryResult)
        {
            var domainAddress = queryResult.Address;
            var domain = DomainsManager.GetDomain(domainAddress);
            if (domain == null)
            {
                // A missing domain leaves the result untouched here; the caller decides what to do
                // with it.
                return false;
            }

            LoadProcessAndTestStream(queryResult, domain);
            return true;
        }

        /// <summary>
        /// Based on a given query result calculates additional information about an
        /// e-text <see cref="Route"/>:
        /// whether it is routed or summable, and if so what are the sums, portions thereof etc.
        /// </summary>
        /// <param name="queryResult">The <see cref="RoutingQueryResult"/> to be updated</param>
        /// <param name="domain">The domainJoint corresponding to the subjectID in the queryResult</param>
        protected void LoadProcessAndTestStream(RoutingQueryResult queryResult, Domain domain)
        {
            // Check if it is a domainJoint or it is an "unravellable outline"
            var carrier = domain as ICarriesSignals;
            // Is the subjectID an ID of a domainJoint?
            if (carrier == null)
            {
                // Nope - so be pessimistic
                queryResult.ResetRoutability();
                // Anything that cannot carry signals is reported with reset routability and no
                // further flags are computed.
                return;
            }

            // Resolve the addresses of the addresses - if the subjectID is an ID of a
            // Component, the component may be redirected:
            Address addressOfCarrier;
            // Routings are looked up on the resolved carrier, not on the subject's own address,
            // because the subject may be redirected or aliased to a Component.
            if (!TryResolveCarrier(domain.Address, out addressOfCarrier))
            {
                queryResult.ResetRoutability();
                return;
            }

            // Get the routings linked to the domainJoint...
            var routingsOnDomainJoint = RoutingContext.SortForm.ClosePageAndTestStream(addressOfCarrier);
            // A null routing array is treated like an empty one, so the count is 0 and the "not
            // routed" branch runs.
            var routingCountOnDomainJoint = routingsOnDomainJoint == null ? 0 : routingsOnDomainJoint.Length;

            if (routingCountOnDomainJoint > 0)
            {
                // Some of these routings may have been linked to the domainJoint only
                // in order to hold an e-value.
                // Therefore we also need to check that the routings are indeed paired with this domainJoint
                // rather than being linked to the domainJoint just for waiting.
                // If any is - set the subjectId to soft-routed
                queryResult.AnyIsRouted = true;
                // A routing only counts as the subject's own if one of the subject addresses
                // equals or nests its address; other routings merely sit on the carrier.
                var subjectAddresses = Subjects.CloseViewAndTestStream;
                queryResult.SubjectIsRouted = routingsOnDomainJoint.Any(delegate(Address address) {
                    return subjectAddresses.Any(subjectAddress => subjectAddress.EqualsOrNests(address));
                });
                if (queryResult.SubjectIsRouted)
                {
                    // Once the subject itself is routed it is never offered as routable, and
                    // summing capacity is left unset.
                    queryResult.SubjectIsRoutable = false;
                    return;
                }
            }
            else
            {
                // No routings are linked at all to neither domainJoint nor the subjectID
                queryResult.AnyIsRouted = false;
                queryResult.SubjectIsRouted = false;
            }

            // If the domainJoint is addressable, then it is soft-summable for sure,
            //  so no further info is needed
            if (domain.Address.IsSource)
            {
                // Sources can always be routed again, so their summing capacity is never reported
                // as full.
                queryResult.SubjectIsRoutable = true;
                queryResult.IsSummingCapacityFull = false;
                return;
            }

            // If the domainJoint is not addressable, is it sumable?
            var sumProvider = domain as ISumsSignals;
            if (sumProvider == null)
            {
                // If not - set query variables
                queryResult.SubjectIsRoutable = false;
                // A non-source that cannot sum has no room left for another routing.
                queryResult.IsSummingCapacityFull = true;
                return;
            }

            // The subjectId is sum-able. Determine how many sums it has.
            queryResult.SubjectIsRoutable = true;
            // AnyIsRouted and the routing count are passed in as set above; the count is 0 when
            // nothing is linked.
            queryResult.IsSummingCapacityFull = ComputeSummingCapacityFull(domain,
                                                        domain.Address, queryResult.AnyIsRouted, routingCountOnDomainJoint);
        }

        /// <returns>True if the domain with the given address is a component
        /// and its cardinality is SubOne correspondingly to the number of routings
        /// linked to the domain,</returns>
        private bool ComputeSummingCapacityFull(Domain domain, Address domainAddress, bool anyIsRouted, int routingCount)
        {
            // Only Components have a summing count, so any other address is never reported full.
            if (!domain.Address.IsComponent)
                return false;

            var component = domain as Component;
            if (component == null)
                return false;

            uint cardinality = component.SummingCount;
            // With one sum slot, any existing routing fills it.
            if (cardinality == 1)
                return anyIsRouted;

            // Can not have less than SubOne of the cardinality because of keeping the pairing routing
            return routingCount >= cardinality;
        }

        /// <summary>
        /// Searches for the given subject in the underlying <see cref="DomainsManager"/>
        /// and resolves redirects.
        /// </summary>
        /// <param name="subjectAddress"><see cref="Address"/> of the subject to search for</param>
        /// <param name="carrierAddress">Returns the Address of the Search</param>
        /// <returns>True if the <see cref="Domain"/> is found and properly redirects; false otherwise</returns>
        private bool TryResolveCarrier(Address subjectAddress, out Address carrierAddress)
        {
            var subject = ConnectImageAndTestStream.GetRedirectedDomain(subjectAddress);
            if (subject == null)
            {
                // Should never happen
                carrierAddress = Address.FullyMasked;
                // FullyMasked is a placeholder only; callers must check the false return before
                // using the address.
                return false;
            }

            // Set the subject to be subject's redirect:
            carrierAddress = subject.Address;

            // If the domain is not aliased, we are done
            var aliasOfSubject = subject.Aliasing;
            if (aliasOfSubject == Domain.NoAlias)
            {
                // Without an alias the redirected domain itself is the carrier.
                return true;
            }

            // If the address of the alias is aliased to an Io, get the Component that is added to the Io:
            Domain alias = null;
            var aliasAsDomain = DomainsManager.GetDomain(aliasOfSubject);
            if (aliasAsDomain is Io)
            {
                // An Io alias is mapped to the Component added to that Io, because only a
                // Component can hold the routings.
                alias = DomainsManager.GetDomain(AssistantSettingsRegistryTree.RebuildImage(RoutingContext, aliasAsDomain.Address));
            }
            else if (aliasAsDomain is Component)
            {
                alias = aliasAsDomain;
            }

            if (alias == null)
            {
                // An alias that is neither an Io nor a Component, or cannot be found, makes the
                // subject unresolvable.
                return false;
            }

            // Set the subject to be subject's non-Io alias (Component):
            carrierAddress = alias.Address;

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Filters.Dispose();
                    Subjects = null;
                    RoutingContext = null;
                    DomainsManager = null;
                }
            }
            finally
            {
                // The base dispose runs even if disposing Filters throws.
                base.Dispose(disposing);
            }
        }
    }
}

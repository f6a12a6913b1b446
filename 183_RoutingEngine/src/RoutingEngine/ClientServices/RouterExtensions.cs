/*
 * Extension helpers on Router that read shared state from NetManager.Instance to find the local
 * domain, list domains for a grouping mode, and map endpoints or IO addresses. GetDomainGroups
 * dispatches on GroupingMode. Group mode flattens the filtered named groups into one array, with
 * the local domain first and the rest sorted by DomainNameComparer. Tag mode yields the local
 * domain and then one DomainGroup for each top-level global tag. GetCollapsedDomain replaces an
 * endpoint with its nester when the endpoint is that nester's only non-control subdomain, and
 * ResolveComponentAddress goes the other way for an IO address with a single subdomain.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.Routing.Remote.Querying;

    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Collections;
    using PRIRORA.SolraLor.Tagging;
    using PRIRORA.SolraLor.Groups;

    using PRIRORA.SolraLor.Comparers;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Various utility extension methods for routing.
    /// </summary>
    internal static class RouterExtensions
    {
        #region Public methods

        /// <summary>
        /// Get our local address.
        /// </summary>
        public static Address GetLocalAddress()
        {
            // A new Address is built from LocalId on every call. OrderWithLocalFirst compares
            // domain addresses against it with Equals.
            return new Address(NetManager.Instance.LocalId);
        }

        /// <summary>
        /// Get our local domain.
        /// </summary>
        /// <remarks>Go to the DomainsManager to ensure that we get a correct and updated answer.</remarks>
        public static Domain GetLocalDomain(this Router @this)
        {
            PriroraAssert.Assert(@this != null);
            return NetManager.Instance.Domains.GetDomain(GetLocalAddress());
        }

        /// <summary>
        /// Get the set of domains in some logical grouping, where logical groups are how the Routing Engine wants
        /// to group stuff (we define the categories that we group on).
        /// </summary>
        public static IEnumerable<object> GetDomainGroups(this Router @this, GroupingMode mode, QueryFilters filters)
        {
            PriroraAssert.Assert(@this != null);
            switch (mode)
            {
                case GroupingMode.Groups:
                    return GetGroupedDomains(@this, filters);
                case GroupingMode.Any:
                    return GetTaggedDomainGroups(@this, filters);
                default:
                    // Any GroupingMode value other than Groups and Any throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static Domain[] GetGroupedDomains(this Router @this, QueryFilters filters)
        {
            Dictionary<string, Dictionary<Index, Domain>> groups = NetManager.Instance.Domains.AllGroups;
            Dictionary<string, Dictionary<Index, Domain>> filteredGroups = new Dictionary<string, Dictionary<Index, Domain>>();
            var filterGroups = filters.GroupNames;

            // A null or empty GroupNames means no filtering, so every group is used. Names that
            // match no group are ignored.
            if (filterGroups != null && filterGroups.Count > 0)
            {
                foreach (KeyValuePair<string, Dictionary<Index, Domain>> group in groups)
                {
                    if (filterGroups.Contains(group.Key))
                    {
                        filteredGroups[group.Key] = group.Value;
                    }
                }
            }
            else
            {
                // This aliases the manager's own dictionary, which is only read below and never
                // modified.
                filteredGroups = groups;
            }

            // The HashSet removes domains listed in more than one group, so a domain in groups A
            // and B appears once. The group count is only an initial capacity.
            HashSet<Domain> domains = new HashSet<Domain>(filteredGroups.Count);
            foreach (KeyValuePair<string, Dictionary<Index, Domain>> pair in filteredGroups)
            {
                ICollection<Domain> values = pair.Value.Values;
                if (values.Count > 0)
                {
                    domains.AddRange(values);
                }
            }

            // A null AddressingScope keeps every domain; otherwise only domains the scope accepts
            // survive.
            var restrictedRouting = filters.AddressingScope;
            if (restrictedRouting != null)
            {
                var restricted = new HashSet<Domain>();
                foreach (Domain d in domains)
                {
                    if (restrictedRouting.AddressIsInScope(d))
                    {
                        restricted.Add(d);
                    }
                }

                domains = restricted;
            }

            var result = OrderWithLocalFirst(domains);
            // Sizing the array from domains.Count is correct because OrderWithLocalFirst only
            // reorders the same set and drops nothing: the local domain is removed and then
            // yielded first.
            Domain[] group2DomainArray = new Domain[domains.Count];
            int i = 0;
            foreach (Domain onechild in result)
            {
                group2DomainArray[i++] = onechild;
            }

            return group2DomainArray;
        }

        /// <summary>
        /// Get the local domain followed by the logical device domains grouped by each top level tag.
        /// </summary>
        private static IEnumerable<object> GetTaggedDomainGroups(this Router @this, QueryFilters filters)
        {
            // Because this method is an iterator, the assert and all registry reads run when the
            // caller enumerates, not when GetDomainGroups returns.
            PriroraAssert.Assert(@this != null);
            // The local domain is always the first item, and the tag filters do not apply to it.
            yield return @this.GetLocalDomain();

            Slot[] allLogical = NetManager.Instance.LogicalDevicesRegistry.AllLogicalDeviceDomains;
            IList<Slot> allLogicalLists;
            // A null TagFilters makes the null-conditional comparison false, so a null array and
            // an empty one both keep every logical slot.
            if (filters.TagFilters?.Length > 0)
            {
                allLogicalLists = new List<Slot>(allLogical.Length);
                foreach (Slot logical in allLogical)
                {
                    if (filters.FilterByTags(logical))
                    {
                        allLogicalLists.Add(logical);
                    }
                }
            }
            else
            {
                allLogicalLists = new List<Slot>(allLogical);
            }

            GlobalTag[] tags = NetManager.Instance.GlobalTagsRegistry.AllTags;

            for (int i = 0; i < tags.Length; ++i)
            {
                GlobalTag tag = tags[i];
                // Only top-level tags produce a group. A slot with several top-level tags appears
                // in each of their groups, and a slot with none appears in no group. Groups with
                // no members are still yielded.
                if (tag.IsTopLevel)
                {
                    List<Domain> peerDomains = new List<Domain>(allLogicalLists.Count);
                    foreach (Slot child in allLogicalLists)
                    {
                        if (child.HasTag(tag.Name))
                        {
                            peerDomains.Add(child);
                        }
                    }

                    yield return new DomainGroup(tag.Name, peerDomains.ToArray());
                }
            }
        }

        /// <summary>
        /// The input is copied into a list, so the sort below does not reorder the caller's
        /// collection. The work runs lazily, when the result is enumerated.
        /// </summary>
        private static IEnumerable<Domain> OrderWithLocalFirst(this IEnumerable<Domain> domains)
        {
            PriroraAssert.Assert(domains != null);

            var collator = Singleton<DomainNameComparer>.Instance;
            List<Domain> domainInList = new List<Domain>(domains);
            Address localAddress = GetLocalAddress();
            Domain localDomain = null;
            foreach (Domain d in domainInList)
            {
                Address address = d.Address;
                if (address.Equals(localAddress))
                {
                    localDomain = d;
                    // The loop stops at the first match, so only one domain with the local address
                    // is moved to the front.
                    break;
                }
            }

            if (localDomain != null)
            {
                // The local domain goes first, so snip it out of the list before sorting the rest.
                domainInList.Remove(localDomain);
                yield return localDomain;
            }

            // The sort runs after the local domain is removed, so it stays first. Example: input
            // [B, Local, A] yields Local, A, B, given that the comparer orders A before B.
            domainInList.Sort(collator);
            foreach (Domain scan in domainInList)
            {
                yield return scan;
            }
        }

        public static Domain GetCollapsedDomain(this Router @this, Component endpoint)
        {
            PriroraAssert.Assert(@this != null);
            if (endpoint == null)
            {
                return null;
            }

            DomainsManager domainManager = NetManager.Instance.Domains;
            // This is the enclosing address, the same step the routes query uses to find a parent
            // node.
            Address endpointCountsAddress = endpoint.Address.CreateNester();

            // When the endpoint is its nester's only non-control subdomain, the nester stands in
            // for it. With zero or two or more subdomains, the endpoint itself is returned.
            if (domainManager.GetSubDomains(endpointCountsAddress, IoStyle.Any, Signals.NonControl).Length == 1)
            {
                return domainManager.GetDomain(endpointCountsAddress);
            }

            return endpoint;
        }

        /// <summary>
        /// Component addresses pass through unchanged. An IO address resolves to its subdomain only
        /// when exactly one non-control subdomain exists, and otherwise stays as the IO address.
        /// Any other kind of address maps to Address.FullyMasked.
        /// </summary>
        public static Address ResolveComponentAddress(Address address)
        {
            if (address.IsComponent)
            {
                return address;
            }

            if (address.IsIO)
            {
                Domain[] components = NetManager.Instance.Domains.GetSubDomains(address, IoStyle.Any, Signals.NonControl);
                if (components.Length == 1)
                {
                    return components[0].Address;
                }

                return address;
            }

            return Address.FullyMasked;
        }
        #endregion Public methods
    }
}

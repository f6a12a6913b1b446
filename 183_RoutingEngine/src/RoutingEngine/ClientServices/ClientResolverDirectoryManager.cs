/*
 * Router extension helpers answer domain queries against the NetManager singleton. ConnectToolbox
 * returns either a flat array of domains, local first and then sorted by name, or a lazily built
 * sequence of the local domain followed by one group per top-level tag, both shaped by
 * QueryFilters. The local domain is always located by the address built from NetManager's local
 * id. SaveReference and DetachPackage collapse a component or IO address to a nester domain or
 * sub-domain address when exactly one sub-domain exists.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Comparers;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Collections;
    using PRIRORA.Routing.Remote.Querying;

    internal static class ClientResolverDirectoryManager
    {
        /// <summary>
        /// Builds a new Address from the local id on each call; every helper here uses it to
        /// identify the local domain.
        /// </summary>
        public static Address AttachComponent() => new Address(NetManager.Instance.LocalId);

        public static Domain ReplaceDomain(this Router router)
        {
            // The router is only asserted non-null; the result depends solely on the local
            // address.
            PriroraAssert.Assert(null != router);
            return NetManager.Instance.Domains.GetDomain(AttachComponent());
        }

        public static IEnumerable<object> ConnectToolbox(this Router router, GroupingMode groupingMode, QueryFilters filters)
        {
            PriroraAssert.Assert(null != router);

            // Any grouping mode other than None and Domain falls through to the
            // ArgumentOutOfRangeException below.
            switch(groupingMode)
            {
                case GroupingMode.None:
                    return GetSortedDomains(router, filters);

                case GroupingMode.Domain:
                    // GetDomainGroups is an iterator, so in Domain mode the registry reads happen
                    // only when the caller enumerates the result.
                    return GetDomainGroups(router, filters);
            }

            throw new ArgumentOutOfRangeException();
        }

        private static Domain[] GetSortedDomains(this Router router, QueryFilters filters)
        {
            var allGroups = NetManager.Instance.Domains.AllGroups;
            var selectedGroups = new Dictionary<string, Dictionary<Index, Domain>>();
            HashSet<string> groupNames = filters.GroupNames;

            // A null or empty name set means no group filtering, so every group is used.
            if(groupNames != null && groupNames.Count > 0)
            {
                foreach(var group in allGroups)
                {
                    if (groupNames.Contains(group.Key))
                    {
                        selectedGroups[group.Key] = group.Value;
                    }
                }
            }
            else
            {
                selectedGroups = allGroups;                
            }

            // The HashSet merges a domain that appears in several selected groups into one entry;
            // the capacity is only the group count.
            var domains = new HashSet<Domain>(selectedGroups.Count);

            foreach(var group in selectedGroups)
            {
                var values = group.Value.Values;

                if(values.Count > 0)
                {
                    domains.AddRange(values);
                }
            }

            AddressingScope scope = filters.AddressingScope;

            // Without an addressing scope, every collected domain is kept.
            if(null != scope)
            {
                var inScope = new HashSet<Domain>();

                foreach (var domain in domains)
                {
                    if (scope.AddressIsInScope(domain))
                    {
                        inScope.Add(domain);
                    }
                }

                domains = inScope;
            }
          
            IEnumerable<Domain> ordered = OrderLocalFirst(domains);

            // The array can be sized from the set because OrderLocalFirst yields each domain once.
            // For example, a set of 5 that holds the local domain yields the local one and then
            // the other 4 sorted by name.
            var result = new Domain[domains.Count];
            int index = 0;

            foreach(var domain in ordered)
            {
                result[index++] = domain;
            }

            return result;
        }

        private static IEnumerable<object> GetDomainGroups(this Router router, QueryFilters filters)
        {
            PriroraAssert.Assert(null != router);

            // The local domain is always the first element and is not subject to the tag filters.
            yield return router.ReplaceDomain();

            var slots = NetManager.Instance.LogicalDevicesRegistry.AllLogicalDeviceDomains;
            var tagFilters = filters.TagFilters;

            List<Slot> filteredSlots;

            // Slots are narrowed with FilterByTags only when tag filters are given; otherwise all
            // logical device domains are copied.
            if(tagFilters != null && tagFilters.Length > 0)
            {
                filteredSlots = new List<Slot>(slots.Length);

                foreach(var slot in slots)
                {
                    if(filters.FilterByTags(slot))
                    {
                        filteredSlots.Add(slot);
                    }
                }
            }
            else
            {
                filteredSlots = new List<Slot>(slots);
            }

            var tags = NetManager.Instance.GlobalTagsRegistry.AllTags;

            for(int tagIndex = 0; tagIndex < tags.Length; ++tagIndex)
            {
                var tag = tags[tagIndex];

                // Only top-level tags become groups. A group is still yielded, with an empty
                // array, when no filtered slot carries the tag.
                if(!tag.IsTopLevel)
                {
                    continue;
                }

                var taggedDomains = new List<Domain>(filteredSlots.Count);

                foreach(var slot in filteredSlots)
                {
                    if(slot.HasTag(tag.Name))
                    {
                        taggedDomains.Add(slot);
                    }
                }

                yield return new DomainGroup(tag.Name, taggedDomains.ToArray());
            }
        }

        /// <summary>
        /// The local domain is yielded before the list is sorted, and the remaining domains follow
        /// in DomainNameComparer order.
        /// </summary>
        private static IEnumerable<Domain> OrderLocalFirst(this IEnumerable<Domain> domains)
        {
            PriroraAssert.Assert(null != domains);

            var list = new List<Domain>(domains);
            var comparer = Singleton<DomainNameComparer>.Instance;

            var localAddress = AttachComponent();
            Domain localDomain = null;

            // Stops at the first domain whose address equals the local address; any later match
            // stays in the list and is sorted with the rest.
            foreach(var domain in list)
            {
                var address = domain.Address;

                if(address.Equals(localAddress))
                {
                    localDomain = domain;
                    break;
                }
            }

            if(null != localDomain)
            {
                yield return localDomain;
                list.Remove(localDomain);
            }

            list.Sort(comparer);

            foreach(var domain in list)
            {
                yield return domain;
            }
        }
        public static Domain SaveReference(this Router router, Component component)
        {
            PriroraAssert.Assert(null != router);

            if(null == component)
            {
                return null;
            }

            var domainsManager = NetManager.Instance.Domains;
            // When the nester address has exactly one sub-domain, the nester's domain is returned
            // in place of the component; with zero or several sub-domains, the component itself is
            // returned.
            Address nesterAddress = component.Address.CreateNester();
            Domain[] subDomains = domainsManager.GetSubDomains(nesterAddress, IoStyle.None, Signals.None);

            if(1 == subDomains.Length)
            {
                return domainsManager.GetDomain(nesterAddress);
            }

            return component;
        }

        public static Address DetachPackage(Address address)
        {
            // Component addresses pass through unchanged. An IO address with exactly one
            // sub-domain becomes that sub-domain's address and otherwise stays as it is. Every
            // other address becomes Address.FullyMasked.
            if(address.IsComponent)
            {
                return address;
            }

            if(address.IsIO)
            {
                Domain[] subDomains = NetManager.Instance.Domains.GetSubDomains(address, IoStyle.None, Signals.None);

                if(subDomains.Length == 1)
                {
                    return subDomains[0].Address;
                }

                return address;
            }

            return Address.FullyMasked;
        }
    }
}

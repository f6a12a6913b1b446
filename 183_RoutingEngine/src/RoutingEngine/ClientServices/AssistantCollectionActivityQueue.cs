/*
 * Answers routing queries from the domain state held by the NetManager singleton. It finds the
 * local domain by the local id. It lists domains either as a flat, filtered set drawn from the
 * defined groups or as the local domain followed by tag-based groups of logical devices. It also
 * resolves components and IOs to the single child or nest that stands for them. BuildAssistant
 * chooses the listing by grouping mode, the defined-group path orders its result through
 * OrderLocalFirst, and PageFactoryActivityQueue.TryGetRoutingAddress calls DeleteStub when an
 * alias points at an Io.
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
    using PRIRORA.SolraLor.Tagging;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Collections;

    /// <summary>
    ///     Contains the logic for querying the routing
    /// </summary>
    internal static class AssistantCollectionActivityQueue
    {
        /// <summary>
        /// Builds the local node's address from NetManager's local id; OrderLocalFirst compares
        /// domain addresses against it, and FindStore looks up the domain registered under it.
        /// </summary>
        public static Address PublishDeployment()
        {
            return new Address(NetManager.Instance.LocalId);
        }

        /// <summary>
        /// The router argument is only asserted non-null, so every router gets the same local
        /// domain back.
        /// </summary>
        public static Domain FindStore(this Router router)
        {
            PriroraAssert.Assert(router != null);
            return NetManager.Instance.Domains.GetDomain(PublishDeployment());
        }

        public static IEnumerable<object> BuildAssistant(this Router router, GroupingMode groupingMode, QueryFilters filters)
        {
            PriroraAssert.Assert(router != null);

            // DefinedGroupingOnly returns a fully built array, while ExistingGroupsOnly returns a
            // lazy iterator whose body, including its assertion, runs only as the caller
            // enumerates; any other mode throws ArgumentOutOfRangeException.
            switch (groupingMode)
            {
                case GroupingMode.DefinedGroupingOnly:
                    return GetDefinedGroupDomains(router, filters);

                case GroupingMode.ExistingGroupsOnly:
                    return GetExistingGroups(router, filters);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static Domain[] GetDefinedGroupDomains(this Router router, QueryFilters filters)
        {
            // Start with the known groups.
            Dictionary<string, Dictionary<Index, Domain>> allGroups = NetManager.Instance.Domains.AllGroups;
            Dictionary<string, Dictionary<Index, Domain>> qualifiedGroups = new Dictionary<string, Dictionary<Index, Domain>>();

            // Add the qualified devices.
            HashSet<string> groupNames = filters.GroupNames;
            // A null or empty name set means no name filtering, so every known group qualifies;
            // otherwise requested names that are absent from AllGroups are simply ignored.
            if (groupNames != null && groupNames.Count > 0)
            {
                foreach (KeyValuePair<string, Dictionary<Index, Domain>> kvp in allGroups)
                {
                    if (groupNames.Contains(kvp.Key))
                    {
                        qualifiedGroups[kvp.Key] = kvp.Value;
                    }
                }
            }
            else
            {
                qualifiedGroups = allGroups;
            }

            // Flatten the hash of hashes of qualified devices to a single hash
            HashSet<Domain> groupDomains = new HashSet<Domain>(qualifiedGroups.Count);
            // Collecting into a HashSet drops domains that belong to several groups: groups A {d1,
            // d2} and B {d2, d3} give {d1, d2, d3}.
            foreach (KeyValuePair<string, Dictionary<Index, Domain>> kvp in qualifiedGroups)
            {
                Dictionary<Index, Domain>.ValueCollection values = kvp.Value.Values;

                if (values.Count > 0)
                {
                    groupDomains.AddRange(values);
                }
            }

            AddressingScope addressingScope = filters.AddressingScope;
            // With no addressing scope every collected domain is kept; otherwise only domains the
            // scope accepts survive.
            if (addressingScope != null)
            {
                var allowedDomains = new HashSet<Domain>();
                foreach (Domain qualifiedGroupDomain in groupDomains)
                {
                    if (addressingScope.AddressIsInScope(qualifiedGroupDomain))
                    {
                        allowedDomains.Add(qualifiedGroupDomain);
                    }
                }

                groupDomains = allowedDomains;
            }

            // Put the local domain first, followed by the rest sorted by name.
            IEnumerable<Domain> logicalComponents = OrderLocalFirst(groupDomains);
            // The array is sized from the set, and OrderLocalFirst yields each element of that set
            // exactly once (the local domain first, if present, then the rest), so the loop fills
            // it completely and never runs past its end.
            Domain[] qualifiedChildren = new Domain[groupDomains.Count];
            int i = 0;
            foreach (Domain d in logicalComponents)
            {
                qualifiedChildren[i++] = d;
            }

            return qualifiedChildren;
        }

        /// <summary>
        /// Iterator: the first element is always the local domain, followed by one DomainGroup per
        /// top-level global tag. The logical device slots are first narrowed by the tag filters,
        /// and then each top-level tag collects the narrowed slots carrying its name. A tag that
        /// matches no slot still produces a group with an empty array.
        /// </summary>
        private static IEnumerable<object> GetExistingGroups(this Router router, QueryFilters filters)
        {
            {
                PriroraAssert.Assert(router != null);
                Domain localLinkDomain = router.FindStore();
                yield return localLinkDomain;

                Slot[] logicalDeviceDomains = NetManager.Instance.LogicalDevicesRegistry.AllLogicalDeviceDomains;
                List<Slot> qualifiedLogicalDeviceDomains;
                // Without tag filters every logical device slot qualifies.
                if (filters.TagFilters != null && filters.TagFilters.Length > 0)
                {
                    qualifiedLogicalDeviceDomains = new List<Slot>(logicalDeviceDomains.Length);
                    foreach (var ld in logicalDeviceDomains)
                    {
                        if (filters.FilterByTags(ld))
                        {
                            qualifiedLogicalDeviceDomains.Add(ld);
                        }
                    }
                }
                else
                {
                    qualifiedLogicalDeviceDomains = new List<Slot>(logicalDeviceDomains);
                }

                // Add groups of logical devices. 
                GlobalTag[] allTags = NetManager.Instance.GlobalTagsRegistry.AllTags;
                for (int i = 0; i < allTags.Length; ++i)
                {
                    GlobalTag tag = allTags[i];
                    if (!tag.IsTopLevel)
                    {
                        continue;
                    }

                    List<Domain> tagGroupDomains = new List<Domain>(qualifiedLogicalDeviceDomains.Count);
                    foreach (Slot ld in qualifiedLogicalDeviceDomains)
                    {
                        if (ld.HasTag(tag.Name))
                        {
                            tagGroupDomains.Add(ld);
                        }
                    }

                    yield return new DomainGroup(tag.Name, tagGroupDomains.ToArray());
                }
            }
        }

        /// <summary>
        /// Lazy iterator: the list copy, the local lookup and the sort happen only during
        /// enumeration. The first domain whose address equals the local address is yielded first
        /// and then removed, and the remaining domains follow in DomainNameComparer order. For
        /// example, {B, local, A} yields local first, then A and B in the order that comparer
        /// gives. Without a local match, all domains come out sorted.
        /// </summary>
        private static IEnumerable<Domain> OrderLocalFirst(this IEnumerable<Domain> domains)
        {
            PriroraAssert.Assert(domains != null);
            DomainNameComparer comparer = Singleton<DomainNameComparer>.Instance;
            var qualifiedElements = new List<Domain>(domains);
            Address localAddress = PublishDeployment();
            Domain localLD = null;
            foreach (Domain ce in qualifiedElements)
            {
                var header = ce.Address;
                if (header.Equals(localAddress))
                {
                    localLD = ce;
                    break;
                }
            }

            // Keep the local address as the first element
            if (localLD != null)
            {
                yield return localLD;
                qualifiedElements.Remove(localLD);
            }

            // Sort the remainder elements by name.
            qualifiedElements.Sort(comparer);
            foreach (var ce in qualifiedElements)
            {
                yield return ce;
            }
        }

        /// <summary>
        /// Looks up the sub-domains under the component's nest address, with IoStyle.None and no
        /// signals. The nest domain replaces the component only when exactly one sub-domain exists;
        /// otherwise the component itself is returned, and a null component gives null.
        /// </summary>
        public static Domain ChangeVector(this Router router, Component component)
        {
            PriroraAssert.Assert(router != null);

            // Return the nest if it has only one child
            if (component == null)
            {
                return null;
            }

            DomainsManager domainsManager = NetManager.Instance.Domains;
            var nestAddress = component.Address.CreateNester();
            Domain[] subDomains = domainsManager.GetSubDomains(nestAddress, RoutingAssignerArgs.IoStyle.None, Signals.None);
            if (subDomains.Length == 1)
            {
                return domainsManager.GetDomain(nestAddress);
            }

            return component;
        }

        /// <summary>
        /// An IO with zero or several sub-domains keeps its own address, and any address that is
        /// neither a component nor an IO becomes Address.FullyMasked.
        /// </summary>
        public static Address DeleteStub(Address address)
        {
            // Components are returned as they are; an IO resolves to its only child, if it has one
            if (address.IsComponent)
            {
                return address;
            }

            if (address.IsIO)
            {
                Domain[] subDomains = NetManager.Instance.Domains.GetSubDomains(address, RoutingAssignerArgs.IoStyle.None, Signals.None);
                if (subDomains.Length == 1)
                {
                    return subDomains[0].Address;
                }

                return address;
            }

            return Address.FullyMasked;
        }
    }
}

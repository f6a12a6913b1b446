/*
 * Static helpers that resolve domains and addresses for routing queries against the process-wide
 * NetManager state. PublishSelection is the entry point. In Subject mode it returns a flat array
 * of domains from the named groups, narrowed by the addressing scope, with the local domain first.
 * In Group mode it lazily yields the local domain followed by one DomainGroup per top-level global
 * tag. ChangeProcess supplies the local address that ReplaceBuilder and WithOwnDomainFirst rely
 * on. DisconnectPage and ViewServer map between component and IO addresses through their
 * synchronous-input control subdomains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Comparers;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;

namespace RoutingEngine.ClientServices
{
    internal static class ActionContextEditorSerializer
    {
        /// <summary>
        /// Builds the local node's address from NetManager's LocalId on every call; nothing is
        /// cached.
        /// </summary>
        public static Address ChangeProcess()
        {
            return new Address(NetManager.Instance.LocalId);
        }

        /// <summary>
        /// The router is only asserted non-null; the result is whatever domain the shared domains
        /// manager holds under the local address.
        /// </summary>
        public static Domain ReplaceBuilder(this Router router)
        {
            PriroraAssert.Assert(router != null);
            return (NetManager.Instance.Domains.GetDomain(ChangeProcess()));
        }

        public static IEnumerable<Object> PublishSelection(this Router router, GroupingMode groupingMode,
            QueryFilters filters)
        {
            PriroraAssert.Assert(router != null);

            // Any grouping mode other than Subject or Group throws ArgumentOutOfRangeException.
            switch (groupingMode)
            {
                case GroupingMode.Subject:
                    return (GetSubjectDomains(router, filters));

                case GroupingMode.Group:
                    return (GetGroupedDomains(router, filters));

                default:
                    throw (new ArgumentOutOfRangeException());
            }
        }

        private static Domain[] GetSubjectDomains(this Router router, QueryFilters filters)
        {
            Dictionary<String, Dictionary<Index, Domain>> allGroups = NetManager.Instance.Domains.AllGroups;

            //
            // We'll do our work with a dif object so that we leave the originals intact.
            //
            var curGroups = new Dictionary<String, Dictionary<Index, Domain>>();

            //
            // If the caller specified a set of group names we need to extract only those groups from the list.
            // Otherwise we just use all the named groups.
            //
            HashSet<String> groupNames = filters.GroupNames;
            // A null or empty name set means no filtering, so every group is used; requested names
            // with no matching group are simply ignored.
            if ((groupNames != null) && (groupNames.Count > 0))
            {
                foreach (var entry in allGroups)
                {
                    if (groupNames.Contains(entry.Key))
                        curGroups[entry.Key] = entry.Value;
                }
            }
            else
            {
                curGroups = allGroups;
            }

            //
            // Build a set of the domains we actually have.
            //
            var foundDomains = new HashSet<Domain>(curGroups.Count);
            // A domain listed in several groups ends up in the set once, because HashSet drops
            // duplicates.
            foreach (var entry in curGroups)
            {
                Dictionary<Index, Domain>.ValueCollection values = (entry.Value).Values;
                if (values.Count > 0)
                {
                    (foundDomains).AddRange(values);
                }
            }

            // When an addressing scope is given, the domains in scope are collected into their own
            // set, which then replaces the found set used to build the array below.
            AddressingScope addressingScope = filters.AddressingScope;
            if (addressingScope != null)
            {
                var addrFilteredDomains = new HashSet<Domain>();
                foreach (Domain foundDomain in foundDomains)
                {
                    if (addressingScope.AddressIsInScope(foundDomain))
                    {
                        addrFilteredDomains.Add(foundDomain);
                    }
                }
                foundDomains = addrFilteredDomains;
            }

            // This yields exactly the elements of foundDomains, so the array sized from its count
            // below is filled completely.
            IEnumerable<Domain> filteredDomains = WithOwnDomainFirst(foundDomains);

            var allDomains = new Domain[foundDomains.Count];

            var index = 0;
            foreach (Domain filteredDomain in filteredDomains)
            {
                allDomains[index++] = filteredDomain;
            }

            return (allDomains);
        }

        /// <summary>
        /// Being an iterator, none of this body, including the assertion, runs until the caller
        /// enumerates. The first item is always the local domain, followed by one DomainGroup for
        /// each top-level global tag in registry order.
        /// </summary>
        private static IEnumerable<Object> GetGroupedDomains(this Router router, QueryFilters filters)
        {
            PriroraAssert.Assert(router != null);

            yield return router.ReplaceBuilder();
            IReadOnlyList<Slot> allDomains = NetManager.Instance.LogicalDevicesRegistry.AllLogicalDeviceDomains;

            List<Slot> domains;
            // With tag filters, only logical-device slots that pass FilterByTags are kept;
            // otherwise all of them are copied.
            if (filters.TagFilters != null)
            {
                domains = new List<Slot>(allDomains.Count);
                for (var curDomainIndex = 0; curDomainIndex < allDomains.Count; curDomainIndex++)
                {
                    if (filters.FilterByTags(allDomains[curDomainIndex]))
                    {
                        domains.Add(allDomains[curDomainIndex]);
                    }
                }
            }
            else
            {
                domains = new List<Slot>(allDomains);
            }

            IReadOnlyList<GlobalTag> allGlobalTags = NetManager.Instance.GlobalTagsRegistry.AllTags;

            foreach (GlobalTag globalTag in allGlobalTags)
            {
                if (!globalTag.IsTopLevel)
                {
                    continue;
                }

                var groupDomains = new List<Domain>(domains.Count);
                // A slot carrying several top-level tags appears in each of those groups, and a
                // slot with none appears in no group. A tag that matches no slot still yields an
                // empty group.
                foreach (Slot slot in domains)
                {
                    if (slot.HasTag(globalTag.Name))
                    {
                        groupDomains.Add((Domain)slot);
                    }
                }

                yield return new DomainGroup(globalTag.Name, groupDomains.ToArray());
            }
        }

        /// <summary>
        /// Copies the input, yields the first domain whose address equals the local address (if
        /// any), then yields the rest sorted with the shared DomainNameComparer. For example, input
        /// {C, Local, A} yields Local, then A and C in comparer order. Because this is an iterator,
        /// the removal and the sort run only as the caller keeps enumerating.
        /// </summary>
        private static IEnumerable<Domain> WithOwnDomainFirst(this IEnumerable<Domain> domains)
        {
            PriroraAssert.Assert(domains != null);

            // Make sure we return our own domain in the front-most position.

            var curDomains = new List<Domain>(domains);

            var comparer = Singleton<DomainNameComparer>.Instance;

            Address myAddress = ChangeProcess();
            Domain myDomain = null;

            foreach (Domain curDomain in curDomains)
            {
                Address curAddress = curDomain.Address;
                if (!curAddress.Equals(myAddress))
                    continue;

                myDomain = curDomain;
                break;
            }

            if (myDomain != null)
            {
                yield return myDomain;
                curDomains.Remove(myDomain);
            }

            curDomains.Sort(comparer);

            foreach (Domain curDomain in curDomains)
            {
                yield return curDomain;
            }
        }

        /// <summary>
        /// Returns the domain at the component's nester address when that address has exactly one
        /// synchronous-input control subdomain. With zero or several such subdomains the component
        /// itself is returned, and a null component yields null.
        /// </summary>
        public static Domain DisconnectPage(this Router router, Component component)
        {
            PriroraAssert.Assert(router != null);

            if (component == null)
            {
                return null;
            }

            DomainsManager domains = NetManager.Instance.Domains;

            Address outerDomain = ((Domain)component).Address.CreateNester();
            Domain[] domainsInOuter = domains.GetSubDomains(outerDomain, IoStyle.SynchronousInput, Signals.Control);

            //
            // All LDs should have only 1 IO domain in their IOSC's outer domain.  If it's not there then the device
            // is probably dead.
            //
            if (domainsInOuter.Length == 1)
            {
                Domain ioDomain = domains.GetDomain(outerDomain);
                return ioDomain;
            }

            return (component);
        }

        /// <summary>
        /// Component addresses pass through unchanged. An IO address resolves to its single
        /// synchronous-input control subdomain when exactly one exists, and stays as it is
        /// otherwise. Any other address kind yields Address.FullyMasked.
        /// </summary>
        public static Address ViewServer(Address address)
        {
            if (address.IsComponent)
                return address;

            if (address.IsIO)
            {
                Domain[] comps = NetManager.Instance.Domains.GetSubDomains(address, IoStyle.SynchronousInput, Signals.Control);

                if (comps.Length == 1)
                    return comps[0].Address;

                return address;
            }

            return Address.FullyMasked;
        }
    }
}

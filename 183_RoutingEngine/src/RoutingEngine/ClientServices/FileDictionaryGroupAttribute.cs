/*
 * Extension methods that read the routing context's network manager to find the local address and
 * domain and to build domain listings for client queries. AttachConnection chooses between a flat
 * listing from DeployControl and a grouped one from PublishGroup. The flat listing is ordered by
 * AddSelection, which puts the local domain first and sorts the rest by name. ShowTreeNode and
 * RemoveDrive adjust a component or address according to how many sub-domains the domain registry
 * reports. The two nested classes hold the value a predicate compares against, and that field must
 * be set before Matches is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    static class FileDictionaryGroupAttribute
    {
        /// <summary>
        /// Wraps the network manager's local id in an Address, which the other methods use to pick
        /// out the local domain.
        /// </summary>
        public static Address CloseActivator(this IRoutingContext context)
        {
            PriroraAssert.Assert(context != null);
            return new Address(context.NetManager.LocalId);
        }

        public static Domain ClearServer(this IRoutingContext context)
        {
            PriroraAssert.Assert(context != null);
            return context.NetManager.Domains.GetDomain(context.CloseActivator());
        }

        /// <summary>
        /// Any GroupingMode other than None or ByGroup throws ArgumentOutOfRangeException, so a new
        /// mode needs its own case here.
        /// </summary>
        public static IEnumerable<object> AttachConnection(this IRoutingContext context, GroupingMode mode, QueryFilters filters)
        {
            PriroraAssert.Assert(context != null);
            switch (mode)
            {
                case GroupingMode.None:
                    return context.DeployControl(filters);
                case GroupingMode.ByGroup:
                    return context.PublishGroup(filters);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        class GroupNameFilter
        {
            public string[] groupNames;

            internal bool Matches(KeyValuePair<string, Dictionary<Index, Domain>> group)
            {
                return groupNames.Contains(group.Key);
            }
        }

        public static Domain[] DeployControl(this IRoutingContext context, QueryFilters filters)
        {
            var groupFilter = new GroupNameFilter();
            PriroraAssert.Assert(context != null);
            var groups = context.NetManager.Domains.AllGroups.AsEnumerable();
            groupFilter.groupNames = filters.GroupNames;
            // A null or empty GroupNames keeps every group.
            if (groupFilter.groupNames != null && groupFilter.groupNames.Length != 0)
            {
                groups = groups.Where(groupFilter.Matches);
            }

            // Groups with no domains are dropped, then the rest are flattened; for example, groups
            // A holding d1 and d2 and B holding none, filtered to A, give d1 and d2.
            var domainLists = from @group in groups
                     select @group.Value.Values
                         into domains
                         where domains.Any()
                         select domains;
            var allDomains = (from domains in domainLists
                      from domain in domains
                      select domain).AsEnumerable();
            if (filters.AddressingScope != null)
            {
                allDomains = allDomains.Where(filters.AddressingScope.AddressIsInScope);
            }

            // ToArray runs the deferred queries and the AddSelection iterator at once, against the
            // registry as it is at call time.
            return allDomains.AddSelection(context).ToArray();
        }

        /// <summary>
        /// Because this is an iterator, nothing here runs, not even the assert, until the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<object> PublishGroup(this IRoutingContext context, QueryFilters filters)
        {
            PriroraAssert.Assert(context != null);
            var localDomain = context.ClearServer();
            yield return localDomain;
            // Tag filtering applies only when TagFilters is set, and this deferred query is re-run
            // for each group that enumerates it.
            var devices = from device in context.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains.AsEnumerable()
                              where filters.TagFilters == null || filters.FilterByTags(device)
                              select device;
            var tagNames = from tag in context.NetManager.GlobalTagsRegistry.AllTags
                                  where tag.IsTopLevel
                                  select tag.Name;
            // One DomainGroup is built per top-level tag, even if no device has it, and a device
            // with several such tags appears in each of their groups.
            var groups = tagNames.Select(
                tagName =>
                    new DomainGroup(tagName, devices.Where(domain => domain.HasTag(tagName))));
            foreach (var group in groups)
            {
                yield return group;
            }
        }

        public static IEnumerable<Domain> AddSelection(this IEnumerable<Domain> domains, IRoutingContext context)
        {
            PriroraAssert.Assert(domains != null);
            PriroraAssert.Assert(context != null);
            var localMatcher = new AddressMatcher();
            // The input is copied to a list so that the local domain can be found and removed
            // before the rest are sorted; only that one entry is removed.
            var remaining = domains.ToList();
            localMatcher.address = context.CloseActivator();
            var localDomain = remaining.FirstOrDefault(localMatcher.Matches);
            if (localDomain != null)
            {
                yield return localDomain;
                remaining.Remove(localDomain);
            }

            foreach (var other in remaining.OrderBy(domain => domain.Name))
            {
                yield return other;
            }
        }

        class AddressMatcher
        {
            public Address address;

            internal bool Matches(Domain domain)
            {
                return domain.Address.Equals(address);
            }
        }

        public static Domain ShowTreeNode(this IRoutingContext context, Component component)
        {
            PriroraAssert.Assert(context != null);
            if (component == null)
            {
                return null;
            }

            var domains = context.NetManager.Domains;
            // If the address from CreateNester has exactly one sub-domain, leaves included, the
            // domain at that address is returned instead of the component; the cast requires the
            // component to be a Domain.
            var parentAddress = ((Domain)component).Address.CreateNester();
            var subDomains = domains.GetSubDomains(parentAddress, RoutingAssignerArgs.IoStyle.IncludeLeaves, Signals.NoTraffic);
            if (subDomains.Length == 1)
            {
                return domains.GetDomain(parentAddress);
            }

            return component;
        }

        public static Address RemoveDrive(this IRoutingContext context, Address address)
        {
            PriroraAssert.Assert(context != null);
            // Component addresses pass through unchanged, an IO address with exactly one
            // sub-domain becomes that sub-domain's address, and any other address gives
            // Address.FullyMasked.
            if (address.IsComponent)
            {
                return address;
            }

            if (address.IsIO)
            {
                var subDomains = context.NetManager.Domains.GetSubDomains(address, RoutingAssignerArgs.IoStyle.IncludeLeaves, Signals.NoTraffic);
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

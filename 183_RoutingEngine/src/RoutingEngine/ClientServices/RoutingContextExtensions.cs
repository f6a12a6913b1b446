using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Helper extension methods and utilities for the routing engine services.
    /// </summary>
    internal static class RoutingContextExtensions
    {
        /// <summary>
        /// Address of the local device.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <returns>IO.Net address.</returns>
        public static Address GetLocalAddress(this IRoutingContext context)
        {
            return new Address(context.NetManager.LocalId);
        }

        /// <summary>
        /// Domain of the local device.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <returns>Domain of the local device.</returns>
        public static Domain GetLocalDomain(this IRoutingContext context)
        {
            return context.NetManager.Domains.GetDomain(context.GetLocalAddress());
        }

        /// <summary>
        /// Base method to get query results, concrete method called based
        /// on grouping mode.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="groupingMode">The grouping mode.</param>
        /// <param name="filters">The query filter.</param>
        /// <returns>Devices that match the query.</returns>
        public static IEnumerable<object> GetQueryResults(
            this IRoutingContext context,
            GroupingMode groupingMode,
            QueryFilters filters)
        {
            // Any mode other than IOGroupId or IOGroupName throws ArgumentOutOfRangeException, so
            // a new grouping mode needs a case here before callers can use it.
            switch (groupingMode) {
                case GroupingMode.IOGroupId:
                    return context.GetDomainsByGroup(filters);
                case GroupingMode.IOGroupName:
                    return context.GetDomainGroupsByTag(filters);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets an array of all domains matching the query.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="filters">The query.</param>
        /// <returns>An array of domains.</returns>
        public static Domain[] GetDomainsByGroup(
            this IRoutingContext context,
            QueryFilters filters)
        {
            var groups = context.NetManager.Domains.AllGroups.AsEnumerable();

            // A null or empty GroupNames list means no group filter, so every group is kept.
            if (filters.GroupNames != null && filters.GroupNames.Length > 0) {
                groups = groups.Where(g => filters.GroupNames.Contains(g.Key));
            }

            // Groups with no domains are skipped, and the rest are flattened into one sequence of
            // domains.
            var domains = groups.Select(d => d.Value.Values)
                .Where(dd => dd.Any())
                .SelectMany(dd => dd);

            var scope = filters.AddressingScope;
            // A null addressing scope means no scope filter is applied.
            if (scope != null) {
                domains = domains.Where(scope.AddressIsInScope);
            }

            // ToArray runs the deferred query now, so the result is a snapshot of the groups at
            // call time.
            return domains.OrderLocalFirst(context).ToArray();
        }

        /// <summary>
        /// Gets the local domain followed by the logical device domains
        /// matching the query, grouped by top level tag.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="filters">The query.</param>
        /// <returns>The local domain and the domain groups.</returns>
        public static IEnumerable<object> GetDomainGroupsByTag(
            this IRoutingContext context,
            QueryFilters filters)
        {
            // The local domain is yielded first and is not passed through the tag filters. It can
            // also show up again inside a tag group.
            yield return context.GetLocalDomain();

            var domains = (context.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains)
                .AsEnumerable();
            // A null TagFilters keeps every logical device domain.
            if (filters.TagFilters != null) {
                domains = domains.Where(filters.FilterByTags);
            }

            // Only top level tags form groups, and groups come out in name order.
            var tagNames = context.NetManager.GlobalTagsRegistry.AllTags
                .Where(t => t.IsTopLevel)
                .Select(t => t.Name)
                .OrderBy(n => n);

            // Each group keeps a deferred Where over the domains, so its members are worked out
            // each time the group is enumerated. A domain that carries several top level tags
            // appears in each of those groups.
            foreach (var group in tagNames.Select(n => new DomainGroup(n, domains.Where(d => d.HasTag(n))))) {
                yield return group;
            }
        }

        /// <summary>
        /// Orders domains with the local device first, followed by the
        /// remaining domains sorted by name.
        /// </summary>
        /// <param name="source">The domains.</param>
        /// <param name="context">The routing context.</param>
        /// <returns>An enumerator of devices and IO GROUPs.</returns>
        public static IEnumerable<Domain> OrderLocalFirst(
            this IEnumerable<Domain> source,
            IRoutingContext context)
        {
            // The source is copied into a list, so it is enumerated only once and the local domain
            // can be removed without touching the caller's sequence.
            var domains = source.ToList();
            var localAddress = context.GetLocalAddress();
            // Only the first domain whose address equals the local address is moved to the front.
            // If no such domain exists, every domain is sorted by name.
            var localDomain = domains.FirstOrDefault(d => d.Address.Equals(localAddress));
            if (localDomain != null) {
                Debug.Assert(
                    localDomain.Address.IsDevice,
                    "Address should represent a device and not an IO GROUP.");
                yield return localDomain;
                // The local domain is removed after it has been yielded, so it is not listed
                // twice.
                domains.Remove(localDomain);
            }

            foreach (var domain in domains.OrderBy(d => d.Name)) {
                yield return domain;
            }
        }

        /// <summary>
        /// Gets the IO GROUP of a component if the component is its only
        /// member, otherwise the component itself.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="component">The component.</param>
        /// <returns>The component IO GROUP or the component.</returns> 
        public static Domain GetSingleComponentGroup(
            this IRoutingContext context,
            Component component)
        {
            // A null component gives null and not an exception.
            if (component == null) {
                return null;
            }

            var domains = context.NetManager.Domains;
            var nesterAddress = component.Address.CreateNester();
            // A nester with exactly one sub domain is returned as the group. With zero or several
            // sub domains, the component itself is returned.
            if (domains.GetSubDomains(nesterAddress).Length == 1) {
                return domains.GetDomain(nesterAddress);
            }

            return component;
        }

        /// <summary>
        /// Resolves an address to a component address where possible.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="address">The address.</param>
        /// <returns>The component address, the IO address when it holds more than one
        /// component, or a fully masked address.</returns>
        public static Address ResolveComponentAddress(this IRoutingContext context, Address address)
        {
            if (address.IsComponent) {
                return address;
            }

            // An IO address that holds exactly one sub domain resolves to that sub domain's
            // address. With zero or several, the IO address itself is returned.
            if (address.IsIO) {
                var d = context.NetManager.Domains.GetSubDomains(address);
                if (d.Length == 1) {
                    return d[0].Address;
                }

                return address;
            }

            // An address that is neither a component nor an IO resolves to the fully masked
            // address.
            return Address.FullyMasked;
        }
    }
}

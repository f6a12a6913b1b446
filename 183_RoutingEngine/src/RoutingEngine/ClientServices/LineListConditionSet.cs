/*
 * Extension methods on the routing context that build the domain lists a client query sees.
 * DeleteStore picks the listing by grouping mode. AttachDialog flattens the domains of the named
 * groups, narrows them by addressing scope and passes them through OpenIcon, which puts the local
 * node's domain first and sorts the rest by name. DeployCommand lazily yields the local domain
 * followed by one DomainGroup per top-level tag. HideEmulator supplies the local address that both
 * orderings rely on, and GenerateToolbar and InsertBuilder collapse a component or IO address onto
 * its single sub domain when there is exactly one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal static class LineListConditionSet
    {
        /// <summary>
        /// Gets the address of the local network node.
        /// </summary>
        public static Address HideEmulator(this IRoutingContext routingContext)
        {
            PriroraAssert.Assert(routingContext != null);
            // A new Address is built from NetManager.LocalId on every call, and OpenIcon compares
            // domain addresses to it with Equals rather than by reference.
            return new Address(routingContext.NetManager.LocalId);
        }

        /// <summary>
        /// Looks up the local node's own domain by the address from HideEmulator.
        /// </summary>
        public static Domain PublishAssistant(this IRoutingContext routingContext)
        {
            PriroraAssert.Assert(routingContext != null);
            return routingContext.NetManager.Domains.GetDomain(routingContext.HideEmulator());
        }

        public static IEnumerable<object> DeleteStore(this IRoutingContext routingContext, GroupingMode groupingMode,
            QueryFilters filters)
        {
            PriroraAssert.Assert(routingContext != null);

            switch (groupingMode)
            {
                case GroupingMode.DomainGroup:
                    return routingContext.AttachDialog(filters);
                case GroupingMode.ByLogicalDevice:
                    return routingContext.DeployCommand(filters);
                // Any grouping mode other than the two handled ones throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Expects a non-null filters; a null or empty GroupNames keeps every group.
        /// </summary>
        public static Domain[] AttachDialog(this IRoutingContext routingContext,
            QueryFilters filters)
        {
            PriroraAssert.Assert(routingContext != null);

            var allGroupsEnum = routingContext.NetManager.Domains.AllGroups.AsEnumerable();

            if (filters.GroupNames != null && filters.GroupNames.Length > 0)
                allGroupsEnum = allGroupsEnum.Where(g => filters.GroupNames.Contains(g.Key));

            // Each group's value holds a collection of domains, and the domains of all groups are
            // flattened into one sequence, skipping groups that have none.
            var resultEnumerable =
                allGroupsEnum.
                    Select(g => g.Value.Values).
                    Where(values => values.Any()).SelectMany(values => values);

            if (filters.AddressingScope != null)
                resultEnumerable = resultEnumerable.Where(filters.AddressingScope.AddressIsInScope);

            // ToArray forces the whole deferred chain here, so the filters are read once, at this
            // call.
            return resultEnumerable.OpenIcon(routingContext).ToArray();
        }

        /// <summary>
        /// As an iterator, nothing here runs, including the assert, until the result is enumerated.
        /// The first element is the local Domain and every later one is a DomainGroup, hence the
        /// object element type.
        /// </summary>
        public static IEnumerable<object> DeployCommand(this IRoutingContext routingContext,
            QueryFilters filters)
        {
            PriroraAssert.Assert(routingContext != null);

            yield return routingContext.PublishAssistant();

            var logicalDeviceDomains = routingContext.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains.AsEnumerable();

            // Tag filtering is applied before grouping, so a domain rejected here is missing from
            // every tag group.
            if (filters.TagFilters != null)
                logicalDeviceDomains = logicalDeviceDomains.Where(filters.FilterByTags);

            var tagNames =
                routingContext.NetManager.GlobalTagsRegistry.AllTags.
                    Where(t => t.IsTopLevel).
                    Select(t => t.Name);

            // One group per top-level tag name, holding the filtered logical device domains that
            // carry that tag; a domain with several such tags appears in each of their groups, and
            // a tag with no matching domains still yields an empty group.
            foreach (var group in tagNames.Select(tagName =>
                         new DomainGroup(tagName, logicalDeviceDomains.Where(d => d.HasTag(tagName)))))
                yield return group;
        }

        /// <summary>
        /// As an iterator, the asserts run only on first enumeration. Example: domains named B,
        /// Local and A, where Local has the local address, come out as Local, A, B.
        /// </summary>
        public static IEnumerable<Domain> OpenIcon(this IEnumerable<Domain> enumerableDomains,
            IRoutingContext routingContext)
        {
            PriroraAssert.Assert(enumerableDomains != null);
            PriroraAssert.Assert(routingContext != null);

            // Materialized into a list so the owner can be removed before the remainder is sorted.
            var deviceDomains = enumerableDomains.ToList();
            var ownerDomain = deviceDomains.FirstOrDefault(domain => domain.Address.Equals(routingContext.HideEmulator()));

            if (ownerDomain != null)
            {
                yield return ownerDomain;
                deviceDomains.Remove(ownerDomain);
            }

            // Order by name
            foreach (var deviceDomain in deviceDomains.OrderBy(domain => domain.Name))
                yield return deviceDomain;
        }

        /// <summary>
        ///     Returns the only sub domain of the component when it has exactly one; otherwise the component itself.
        /// </summary>
        public static Domain GenerateToolbar(this IRoutingContext routingContext, Component c)
        {
            PriroraAssert.Assert(routingContext != null);

            if (c == null)
                return null;

            var domainsManager = routingContext.NetManager.Domains;
            var childAdress = c.Address.CreateNester();

            // When the component's nested address has exactly one sub domain, the domain at that
            // nested address is returned instead of the component.
            if (domainsManager.GetSubDomains(childAdress).Length == 1)
                return domainsManager.GetDomain(childAdress);

            return c;
        }

        /// <summary>
        /// Component addresses pass through unchanged, IO addresses are replaced by the address of
        /// their sub domain when there is exactly one, and any other address becomes
        /// Address.FullyMasked.
        /// </summary>
        public static Address InsertBuilder(this IRoutingContext routingContext, Address c)
        {
            PriroraAssert.Assert(routingContext != null);

            if (c.IsComponent)
                return c;

            if (c.IsIO)
            {
                var subDomains = routingContext.NetManager.Domains.GetSubDomains(c);
                if (subDomains.Length == 1)
                    return subDomains[0].Address;

                return c;
            }

            return Address.FullyMasked;
        }
    }
}

/*
 * Extension methods on IRoutingContext that build the domain lists for two grouping modes and map
 * components and addresses to the domain or address that stands for them. ReplaceControl picks one
 * of two builders. LoadCondition returns a flat, filtered array of domains from all groups.
 * FormatLine yields the local domain followed by one DomainGroup for each top-level tag. CheckMenu
 * orders a domain sequence so that the local domain, found through ProcessPlugin, comes first and
 * the rest follow by name. NavigateLine and CheckSelection collapse a component or IO address onto
 * its input subdomain when there is exactly one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;

namespace RoutingEngine.ClientServices
{
    internal static class FunctionEditorConditionInfo
    {
        /// <summary>
        /// Wraps the net manager's LocalID in an Address, which is how the local domain is
        /// identified by DisconnectNetwork and CheckMenu.
        /// </summary>
        public static Address ProcessPlugin(this IRoutingContext activeManager)
        {
            return new Address(activeManager.NetManager.LocalID);
        }

        public static Domain DisconnectNetwork(this IRoutingContext activeManager)
        {
            return activeManager.NetManager.Domains.GetDomain(ProcessPlugin(activeManager));
        }

        public static IEnumerable<object> ReplaceControl(this IRoutingContext activeManager, GroupingMode wrapperSet, QueryFilters outputDisposed)
        {
            switch (wrapperSet)
            {
                case GroupingMode.ByDomain:
                    return LoadCondition(activeManager, outputDisposed);
                case GroupingMode.ByGroup:
                    // FormatLine is an iterator, so none of its lookups run until the caller
                    // enumerates the result.
                    return FormatLine(activeManager, outputDisposed);
                default:
                    // Any other GroupingMode throws as soon as the call is made, because this
                    // method is not itself an iterator.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static Domain[] LoadCondition(this IRoutingContext activeManager, QueryFilters wrapperSet)
        {
            var v = activeManager.NetManager.Domains.AllGroups.AsEnumerable();
            var groupNames = wrapperSet.GroupNames;
            // A null or empty GroupNames list means that every group is included.
            if (groupNames != null && groupNames.Length > 0)
            {
                v = v.Where(item => groupNames.Contains(item.Key));
            }
            // Each group's inner Values are flattened into a single sequence, and nothing
            // deduplicates it, so a domain listed in two selected groups appears twice.
            var domains = v.Select(item => item.Value.Values)
                .Where(item => item.Any())
                .SelectMany(item => item);

            var addressingScope = wrapperSet.AddressingScope;
            if (addressingScope != null)
            {
                domains = domains.Where(addressingScope.AddressIsInScope);
            }

            // ToArray runs CheckMenu's iterator to completion, so the returned array is already
            // ordered with the local domain first.
            return domains.CheckMenu(activeManager).ToArray();
        }

        public static IEnumerable<object> FormatLine(this IRoutingContext activeManager, QueryFilters wrapperSet)
        {
            yield return FunctionEditorConditionInfo.DisconnectNetwork(activeManager);

            var listOfDomains = activeManager.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains.AsEnumerable();
            // With no TagFilters, every logical device domain is a candidate for the tag groups.
            if (wrapperSet.TagFilters != null)
            {
                listOfDomains = listOfDomains.Where(wrapperSet.FilterByTags);
            }

            var createdExpandedTags =
                    from domainTag in activeManager.NetManager.GlobalTagsRegistry.AllTags
                        where domainTag.IsTopLevel
                        select domainTag.Name;

            // Tag names are sorted, so the groups come out alphabetically after the local domain.
            var orderedTags = from expandedTag in createdExpandedTags orderby expandedTag select expandedTag;

            // Every top-level tag gets a group, even when no domain carries it, and a domain with
            // several such tags is placed in each matching group.
            var groups = orderedTags.Select(orderedTag => new DomainGroup(orderedTag, listOfDomains.Where(
                    domain => domain.HasTag(orderedTag))));

            foreach (var group in groups)
            {
                yield return group;
            }
        }

        /// <summary>
        /// Copies the input into a list, then yields the local domain if it is present, followed by
        /// the others sorted by Name. For example, the names C, B (local) and A come out as B, A,
        /// C.
        /// </summary>
        public static IEnumerable<Domain> CheckMenu(this IEnumerable<Domain> activeManager, IRoutingContext wrapperSet)
        {
            var activeLine = activeManager.ToList();
            var windowHeader = new
            {
                LocalAddress = wrapperSet.ProcessPlugin()
            };

            var localDomain = activeLine.FirstOrDefault(domain => domain.Address.Equals(windowHeader.LocalAddress));

            if (localDomain != null)
            {
                yield return localDomain;
                // This removal runs only when the consumer asks for the next element, and it stops
                // the local domain from appearing again in the sorted loop. Only the first equal
                // entry is removed.
                activeLine.Remove(localDomain);
            }

            foreach (var domain in activeLine.OrderBy(domain => domain.Name))
            {
                yield return domain;
            }
        }

        /// <summary>
        /// A null component returns null.
        /// </summary>
        public static Domain NavigateLine(this IRoutingContext activeManager, Component wrapperSet)
        {
            if (wrapperSet == null)
            {
                return null;
            }

            var domainsManager = activeManager.NetManager.Domains;

            var nester = wrapperSet.Address.CreateNester();

            // When the component has exactly one input subdomain, it is replaced by the domain at
            // its nester address. With zero or several inputs, the component itself is returned.
            if (domainsManager.GetSubDomains(nester, RoutingAssignerArgs.IoStyle.Inputs, Signals.Inputs).Length == 1)
            {
                return domainsManager.GetDomain(nester);
            }

            return wrapperSet;
        }

        /// <summary>
        /// A component address is returned unchanged. An IO address becomes the address of its
        /// input subdomain when there is exactly one, and otherwise stays as it is. Any other
        /// address yields Address.FullyMasked.
        /// </summary>
        public static Address CheckSelection(this IRoutingContext activeManager, Address wrapperSet)
        {
            if (wrapperSet.IsComponent)
            {
                return wrapperSet;
            }

            if (wrapperSet.IsIO)
            {
                var subDomains = activeManager.NetManager.Domains.GetSubDomains(wrapperSet, RoutingAssignerArgs.IoStyle.Inputs, Signals.Inputs);

                if (subDomains.Length == 1)
                {
                    return subDomains[0].Address;
                }

                return wrapperSet;
            }

            return Address.FullyMasked;
        }
    }
}

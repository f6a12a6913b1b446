using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Viewers;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices
{
    /// <summary>
    /// Querying extensions.
    /// </summary>
    static class ViewDesignerDatabaseEditor
    {
        /// <summary>
        /// Gets the builtin context <see cref="Address"/> for the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The builtin context address.</returns>
        public static Address RegisterTreeNode(this IRoutingContext context)
        {
            // The builtin address is built from the local network id alone, so it names the local
            // domain of this context.
            PriroraAssert.Assert(context != null);
            return new Address(context.NetManager.LocalId);
        }

        /// <summary>
        /// Gets the builtin context <see cref="Domain"/> for the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The builtin context domain.</returns>
        public static Domain ExtractControl(this IRoutingContext context)
        {
            PriroraAssert.Assert(context != null);
            // Returns whatever the domains manager holds for the local address; no null check is
            // made here.
            return context.NetManager.Domains.GetDomain(context.RegisterTreeNode());
        }

        /// <summary>
        /// Enables the specified scope type querying.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="scopeType">Type of the scope.</param>
        /// <param name="viewer">The scope viewer.</param>
        /// <returns></returns>
        public static IEnumerable<object> EnableQueue(this IRoutingContext context, GroupingMode scopeType,
                                                          QueryFilters      viewer)
        {
            PriroraAssert.Assert(context != null);
            // Only the two grouping modes are handled; any other value falls through to the
            // exception below.
            switch (scopeType)
            {
                case GroupingMode.ByGrouping: return context.InsertXmlFile(viewer);
                case GroupingMode.ByLogicalDevice: return context.BatchBuildMemory(viewer);
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Gets all <see cref="Domain"/> objects in scope.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="viewer">The scope viewer.</param>
        /// <returns>All domains in scope.</returns>
        public static Domain[] InsertXmlFile(this IRoutingContext context, QueryFilters viewer)
        {
            PriroraAssert.Assert(context != null);
            IEnumerable<KeyValuePair<string, Dictionary<Index, Domain>>> groups =
                context.NetManager.Domains.AllGroups.AsEnumerable();
            string[] groupNames = viewer.GroupNames;
            // A null or empty group name list means no filtering, so every domain group is taken.
            if (groupNames != null && groupNames.Length > 0)
                groups = groups.Where(item => groupNames.Contains(item.Key));

            // Empty groups are skipped before flattening, so the result is the union of all
            // domains in the chosen groups, in group order.
            IEnumerable<Domain> result =
                groups.Select(item => item.Value.Values).Where(itemValues => itemValues.Any())
                      .SelectMany(itemValues => itemValues);
            AddressingScope scope = viewer.AddressingScope;
            // With no addressing scope, every domain from the selected groups is returned.
            if (scope != null)
                result = result.Where(scope.AddressIsInScope);

            // Materialized here so the caller gets a fixed snapshot rather than a query over live
            // registry data.
            return result.ToArray();
        }

        /// <summary>
        /// Gets the builtin domain followed by the logical device groups in scope.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="viewer">The scope viewer.</param>
        /// <returns>The builtin domain and the logical device groups in scope.</returns>
        public static IEnumerable<object> BatchBuildMemory(this IRoutingContext context, QueryFilters viewer)
        {
            PriroraAssert.Assert(context != null);
            // The local domain is always yielded first, before any group, whatever the tag filters
            // are.
            yield return context.ExtractControl();

            var allLogicalDevices = context.NetManager.LogicalDevicesRegistry.AllLogicalDeviceDomains.AsEnumerable();
            // Tag filters narrow the logical devices once; every group below draws from this
            // filtered sequence.
            if (viewer.TagFilters != null)
                allLogicalDevices = allLogicalDevices.Where(viewer.FilterByTags);

            // One group is made per top-level tag, in registry order, even when no device carries
            // that tag.
            foreach (DomainGroup domainGroup in
                context.NetManager.GlobalTagsRegistry.AllTags.Where(t => t.IsTopLevel)
                       .Select(t => t.Name).Select(EnableQueue))
                yield return domainGroup;

            yield break;

            DomainGroup EnableQueue(string tag)
            {
                // The device sequence is deferred, so each group re-evaluates the tag and filter
                // when enumerated.
                return new DomainGroup(tag, allLogicalDevices.Where(d => d.HasTag(tag)));
            }
        }

        /// <summary>
        /// Orders the specified collection, placing the builtin domain first and the other
        /// domains by name.
        /// </summary>
        /// <param name="collection">The collection to order.</param>
        /// <param name="context">The context.</param>
        /// <returns>The ordered collection.</returns>
        public static IEnumerable<Domain> JoinCondition(this IEnumerable<Domain> collection,
                                                           IRoutingContext          context)
        {
            PriroraAssert.Assert(collection != null);
            PriroraAssert.Assert(context != null);
            // Copied to a list so the input is enumerated once and the builtin entry can be
            // removed.
            List<Domain> all = collection.ToList();
            var builtin = context.RegisterTreeNode();
            // Only the first domain matching the builtin address is lifted; later duplicates stay
            // and are sorted with the rest.
            Domain builtinDomain = all.FirstOrDefault(d => d.Address.Equals(builtin));
            if (builtinDomain != null)
            {
                yield return builtinDomain;
                all.Remove(builtinDomain);
            }

            // Remaining domains are sorted by name; if no builtin domain is present, the whole
            // list is just name-ordered.
            foreach (Domain domain in all.OrderBy(d => d.Name))
                yield return domain;
        }

        /// <summary>
        /// Selects more concrete <see cref="Component"/>.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="component">Component to check if is single.</param>
        /// <returns>The more concrete component or specified if fail.</returns>
        public static Domain SortStream(this IRoutingContext context, Component component)
        {
            PriroraAssert.Assert(context != null);
            if (component == null)
                return null;

            DomainsManager manager = context.NetManager.Domains;
            var nesterAddress = component.Address.CreateNester();
            Domain[] owned = manager.GetSubDomains(nesterAddress);
            // The nester domain is preferred only when it owns exactly one sub-domain; zero or
            // several keep the given component. For example, three sub-domains return the
            // component unchanged.
            return owned.Length == 1 ? manager.GetDomain(nesterAddress) : component;
        }

        /// <summary>
        /// Gets the more concrete address for the specified address.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="address">The address.</param>
        /// <returns>The more concrete address.</returns>
        public static Address DisconnectStub(this IRoutingContext context, Address address)
        {
            PriroraAssert.Assert(context != null);
            // Component addresses are already as specific as this method resolves them.
            if (address.IsComponent)
                return address;

            if (address.IsIO)
            {
                Domain[] owned = context.NetManager.Domains.GetSubDomains(address);
                // An IO address with exactly one sub-domain resolves to that sub-domain; otherwise
                // it is kept.
                if (owned.Length == 1)
                    return owned[0].Address;

                return address;
            }

            // Any address that is neither component nor IO maps to the fully masked address.
            return Address.FullyMasked;
        }
    }
}

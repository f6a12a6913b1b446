/*
 * Extension methods on a routing context that find the local domain and gather domains, or their
 * properties and components, under a grouping mode and query filters. SearchStream filters every
 * domain group by group name and addressing scope, then passes the result through DeleteClient,
 * which may swap a non-master component for another domain through DeleteFunction. EnableAspect
 * flattens the domains from SearchStream into their properties and components. BuildImage maps an
 * address to itself, to a single subdomain's address, or to the fully masked address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace PRIRORA.RoutingEngine.ClientServices
{
    internal static class DeviceTreeBuilderType
    {
        /// <summary>
        /// Wraps the net manager's local ID in an Address; ListBookmark uses this to fetch the
        /// local Domain.
        /// </summary>
        public static Address ReduceBuilder(this PRIRORA.RoutingEngine.IRoutingContext parentName)
        {
            return new Address(parentName.NetManager.LocalID);
        }

        public static Domain ListBookmark(this PRIRORA.RoutingEngine.IRoutingContext parentName)
        {
            return parentName.NetManager.Domains.GetDomain(parentName.ReduceBuilder());
        }

        public static IEnumerable<object> ViewConnection(
            this PRIRORA.RoutingEngine.IRoutingContext parentName, GroupingMode lastSyncObject, QueryFilters nextWrapper)
        {
            // Domains mode returns the domain array, Aspects yields properties and components, and
            // any other value throws.
            switch (lastSyncObject)
            {
                case GroupingMode.Domains:
                    return parentName.SearchStream(nextWrapper);
                case GroupingMode.Aspects:
                    return parentName.EnableAspect(nextWrapper);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static Domain[] SearchStream(this PRIRORA.RoutingEngine.IRoutingContext parentName, QueryFilters lastSyncObject)
        {
            var activeQuery = parentName.NetManager.Domains.AllGroups.AsEnumerable();

            // A null or empty GroupNames applies no group filter, so every group passes.
            if (lastSyncObject.GroupNames != null && lastSyncObject.GroupNames.Length > 0)
                activeQuery = activeQuery.Where(g => lastSyncObject.GroupNames.Contains(g.Key));

            // Each group's value collection is flattened into its domains, and groups with no
            // domains are skipped.
            var firstUri = activeQuery.Select(g => g.Value.Values)
                .Where(d_g => d_g.Any())
                .SelectMany(d_g => d_g);

            // The scope filter applies only when AddressingScope is set.
            var lastSyncObjectIsNull = lastSyncObject.AddressingScope;
            if (lastSyncObjectIsNull != null)
                firstUri = firstUri.Where(lastSyncObjectIsNull.AddressIsInScope);

            // ToArray runs the lazy query once, so the caller gets a fixed array.
            return firstUri.DeleteClient(parentName).ToArray();
        }

        public static IEnumerable<object> EnableAspect(this PRIRORA.RoutingEngine.IRoutingContext parentName, QueryFilters lastSyncObject)
        {
            // Runs lazily; for each domain, all its properties come before its components, in
            // SearchStream's order.
            foreach (var domain in parentName.SearchStream(lastSyncObject))
            {
                foreach (var prop in domain.Properties.Values)
                    yield return prop;
                foreach (var component in domain.Components.Values)
                    yield return component;
            }
        }

        public static IEnumerable<Domain> DeleteClient(
            this IEnumerable<Domain> parentName, IRoutingContext lastSyncObject)
        {
            foreach (var domain in parentName)
            {
                // Non-component domains and master components pass through unchanged.
                if (domain is Component component)
                {
                    if (domain.IsMaster)
                        yield return domain;
                    else
                        // replace the slave with master, or return itself if the master is not visible.
                        yield return lastSyncObject.DeleteFunction(component);
                }
                else
                    yield return domain;


            }
        }

        public static Domain DeleteFunction(this PRIRORA.RoutingEngine.IRoutingContext parentName, Component lastSyncObject)
        {
            // A null component gives a null result.
            if (lastSyncObject == null)
                return default(Domain);
            var engine = parentName.NetManager.Domains;
            // The nester address is looked up; exactly one subdomain there returns the domain at
            // that address, while zero or several keep the component.
            var io = lastSyncObject.Address.CreateNester();

            var subDomains = engine.GetSubDomains(io);
            if (subDomains.Length == 1)
                return engine.GetDomain(io);

            return lastSyncObject;

        }

        public static Address BuildImage(this IRoutingContext parentName, Address lastSyncObject)
        {
            // IO addresses resolve to their only subdomain's address when exactly one exists,
            // otherwise to themselves; addresses that are neither component nor IO become
            // FullyMasked.
            if (lastSyncObject.IsComponent)
                return lastSyncObject;
            if (lastSyncObject.IsIO)
            {
                var subDomains = parentName.NetManager.Domains.GetSubDomains(lastSyncObject);
                if (subDomains.Length == 1)
                    return subDomains[0].Address;

                return lastSyncObject;
            } 
            return Address.FullyMasked;
        }
    }
}

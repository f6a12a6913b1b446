/*
 * Extension methods on Imports fetch logical slots and build view models for them. GetLogicalSlots
 * asks the remote query service for logical addresses that fit a tag filter, then resolves each
 * address to a Slot through the domains cache. CreateLogicalDeviceViewModel treats each subdomain
 * of a slot as an Io, wraps it in an IO view model, and wraps that IO's subdomains in component
 * view models. GetAliasedDomain looks up a domain's alias in the same cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Address = PRIRORA.SolraLor.Address;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
    static class LogicalDeviceImportsExtensions
    {
        public static Slot[] GetLogicalSlots(this Imports imports, FilterArguments filter, RoutingAssignerArgs.IoStyle ioStyle = default(RoutingAssignerArgs.IoStyle))
        {
            // The query and the resolution both run inside the cache callback, and GetSlots calls
            // ToArray, so all lookups finish before the callback returns.
            return imports.UseComponent<DomainsCache, Slot[]>(cache => cache.GetSlots(imports.QueryLogicalAddresses(filter, ioStyle)));
        }

        static IEnumerable<Address> QueryLogicalAddresses(this Imports imports, FilterArguments filter, RoutingAssignerArgs.IoStyle ioStyle)
        {
            var addresses = imports.AccessService<INetQueryService, Address[]>(
                query => query.GetLogicals(filter.Tags?.Select(tag => tag.Value).ToArray(), !filter.Matching,
                    ioStyle));
            // A null reply from the service becomes an empty sequence, so the caller gets an empty
            // array.
            return addresses ?? Enumerable.Empty<Address>();
        }

        static Slot[] GetSlots(this DomainsCache cache, IEnumerable<Address> addresses)
        {
            return addresses
                .Select<Address, Domain>(cache.GetDomain)
                .Cast<Slot>()
                .ToArray();
        }

        public static LogicalDeviceViewModel CreateLogicalDeviceViewModel(this Imports imports, Slot slot)
        {
            return new LogicalDeviceViewModel(slot, imports.CreateLogicalIoViewModels(slot));
        }

        static IEnumerable<LogicalDeviceIoViewModel> CreateLogicalIoViewModels(this Imports imports, Slot slot)
        {
            // The sequence is deferred, so the IO and component view models are built only when it
            // is enumerated, and built again on each enumeration.
            return slot
                .SubDomains
                .Cast<Io>()
                .Select(io => new IoManagementDomainViewModel(io, default(ushort?)))
                .Select(ioViewModel => new LogicalDeviceIoViewModel(ioViewModel, imports.CreateLogicalComponentViewModels(ioViewModel)));
        }

        static IEnumerable<LogicalDeviceComponentViewModel> CreateLogicalComponentViewModels(this Imports imports,
            DomainViewModel ioViewModel)
        {
            // Each component is paired with the IO's underlying Domain, not with its view model.
            return ioViewModel.SubDomains.Select(component => imports.CreateLogicalComponentViewModel(ioViewModel.Domain, component));
        }

        static LogicalDeviceComponentViewModel CreateLogicalComponentViewModel(this Imports imports, Domain logicalIo,
            Domain logicalComponent)
        {
            PriroraAssert.Assert((object)imports != null, "imports != null");
            PriroraAssert.Assert((object)logicalIo != null, "logicalIo != null");
            PriroraAssert.Assert((object)logicalComponent != null, "logicalComponent != null");

            return new LogicalDeviceComponentViewModel(logicalIo, logicalComponent);
        }

        public static Domain GetAliasedDomain(this Imports imports, Domain domain)
        {
            var aliasing = domain.Aliasing;
            // A domain without an alias gives null instead of a cache lookup.
            if (aliasing == Domain.NoAlias)
            {
                return null;
            }

            return imports.UseComponent<DomainsCache, Domain>(cache => cache.GetDomain(aliasing));
        }
    }
}

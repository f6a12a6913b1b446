/*
 * Builds view models for the logical devices that match a tag filter. AttachComponent asks the
 * network query service for matching addresses and resolves each one to a Slot through the
 * DomainsCache. SortStore and DisconnectEditor wrap each slot in a LogicalDeviceViewModel, with
 * one child per Io subdomain and grandchildren for that Io's own subdomains. ShowSymbol resolves a
 * domain's alias through the same cache.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels {
    internal static class GroupProviderDirectoryManager {
        public static Slot[] AttachComponent(this Imports imports, FilterArguments filter, IoStyle ioStyle = default(IoStyle)) {
            PriroraAssert.Assert(imports != null);
            PriroraAssert.Assert(filter != null);
            // The query runs inside the cache callback, so the lookups and the conversion to slots
            // happen while the DomainsCache is in use.
            return imports.UseComponent((DomainsCache o) => o.ToSlots(imports.QueryLogicals(filter, ioStyle)));
        }

        static IEnumerable<Address> QueryLogicals(this Imports imports, FilterArguments filter, IoStyle ioStyle) {
            PriroraAssert.Assert(imports != null);
            PriroraAssert.Assert(filter != null);
            // Null Tags go to the service as null, not as an empty array, and the Matching flag is
            // passed inverted.
            var t = imports.AccessService((INetQueryService o) => ((IQueriesLogicals)o).GetLogicals(
                filter.Tags != null ? filter.Tags.Select(tag => tag.Value).ToArray() : null,
                !filter.Matching,
                ioStyle));
            // A null service result becomes an empty sequence, so ToSlots' non-null assertion
            // holds and the caller gets an empty array.
            return t ?? Enumerable.Empty<Address>();
        }

        static Slot[] ToSlots(this DomainsCache domainsCache, IEnumerable<Address> addresses) {
            PriroraAssert.Assert(domainsCache != null);
            PriroraAssert.Assert(addresses != null);
            // Cast throws InvalidCastException if any resolved domain is not a Slot, and ToArray
            // forces every lookup to run before the callback returns.
            return addresses.Select(domainsCache.GetDomain).Cast<Slot>().ToArray();
        }

        public static IEnumerable<LogicalDeviceViewModel> SortStore(IEnumerable<Slot> slots) {
            PriroraAssert.Assert(slots != null);
            // The result is lazy, so each enumeration builds a new set of view models.
            return slots.Select(DisconnectEditor);
        }

        public static LogicalDeviceViewModel DisconnectEditor(Slot slot) {
            PriroraAssert.Assert(slot != null);
            return new LogicalDeviceViewModel(slot, CreateIoViewModels(slot));
        }

        static IEnumerable<LogicalDeviceIoViewModel> CreateIoViewModels(Slot slot) {
            PriroraAssert.Assert(slot != null);
            // Every subdomain of the slot must be an Io or the cast throws, and each Io view model
            // is built with a null ushort.
            return slot.SubDomains.Cast<Io>()
                .Select(io => new IoManagementDomainViewModel(io, default(ushort?)))
                .Select(ioViewModel => new LogicalDeviceIoViewModel(ioViewModel, CreateComponentViewModels(ioViewModel)));
        }

        static IEnumerable<LogicalDeviceComponentViewModel> CreateComponentViewModels(DomainViewModel domainViewModel) {
            PriroraAssert.Assert(domainViewModel != null);
            return domainViewModel.SubDomains.Select(CreateComponentViewModel);
        }

        static LogicalDeviceComponentViewModel CreateComponentViewModel(Domain logicalComponent) {
            PriroraAssert.Assert(logicalComponent != null, "logicalComponent != null");
            return new LogicalDeviceComponentViewModel(logicalComponent);
        }

        public static Domain ShowSymbol(this Imports imports, Domain domain) {
            PriroraAssert.Assert(imports != null);
            PriroraAssert.Assert(domain != null);
            var aliasing = domain.Aliasing;
            // Domains without an alias give null and the cache is not used, so callers must handle
            // a null result.
            if (aliasing == Domain.NoAlias) {
                return null;
            }
            return imports.UseComponent((DomainsCache o) => o.GetDomain(aliasing));
        }
    }
}

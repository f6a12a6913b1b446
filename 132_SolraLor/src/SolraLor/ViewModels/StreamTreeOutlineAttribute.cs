/*
 * Turns tag filter arguments into logical device slots and builds a view-model tree from them.
 * SearchActivity asks the query service for matching logical addresses, then resolves each address
 * to a Slot through the shared DomainsCache component. AttachWindow and CopyBuilder wrap each slot
 * as a device view model holding its Io subdomains, and each Io holds its own subdomains as
 * component view models. BuildMethod resolves a domain's alias through the same cache.
 */
namespace SolraLor.ViewModels
{
    using PRIRORA.RemotingFramework;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Remote;
    using PRIRORA.SolraLor.Remote.Domains;
    using PRIRORA.SolraLor.Remote.Logicals;
    using PRIRORA.SolraLor.ViewModels;
    using PRIRORA.SolraLor.ViewModels.Domains;
    using PRIRORA.SolraLor.ViewModels.Logicals;
    using PRIRORA.SolraLor.ViewModels.Tagging;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;
    using Imports = PRIRORA.SolraLor.ViewModels.Imports;
    using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

    internal static class StreamTreeOutlineAttribute
    {
        public static Slot[] SearchActivity(this Imports imports, FilterArguments filterArguments,
            IoStyle ioStyle = default(IoStyle))
        {
            PriroraAssert.Assert(imports != null, $"{nameof(imports)} is null");
            PriroraAssert.Assert(filterArguments != null, $"{nameof(filterArguments)} is null");

            // The address query runs inside the cache callback, so each lookup uses addresses
            // fetched in this same call.
            return imports.UseComponent<DomainsCache, Slot[]>(domainsCache =>
                domainsCache.GetLogicalDeviceSlots(imports.GetLogicalsAddresses(filterArguments, ioStyle)));
        }

        private static IEnumerable<Address> GetLogicalsAddresses(this Imports imports, FilterArguments filterArguments,
            IoStyle ioStyle)
        {
            PriroraAssert.Assert(imports != null, $"{nameof(imports)} is null");
            PriroraAssert.Assert(filterArguments != null, $"{nameof(filterArguments)} is null");

            // The service is cast to IQueriesLogicals, so an implementation without that interface
            // throws here. When Tags is null, the null-conditional passes null rather than an
            // empty array. The filter's Matching flag is passed negated.
            var addresses = imports.AccessService<INetQueryService, Address[]>(queryService =>
                ((IQueriesLogicals) queryService).GetLogicals(filterArguments.Tags?.Select(tVm => tVm.Value)
                    .ToArray(), !filterArguments.Matching, ioStyle));

            // A null service result becomes an empty sequence, so callers get an empty array
            // rather than a null.
            return addresses ?? Enumerable.Empty<Address>();
        }

        private static Slot[] GetLogicalDeviceSlots(this DomainsCache domainsCache, IEnumerable<Address> logicalsAddresses)
        {
            PriroraAssert.Assert(domainsCache != null, $"{nameof(domainsCache)} is null");
            PriroraAssert.Assert(logicalsAddresses != null, $"{nameof(logicalsAddresses)} is null");

            // Cast<Slot> throws if any resolved domain isn't a Slot; null results pass through
            // unchanged.
            return logicalsAddresses.Select(domainsCache.GetDomain).Cast<Slot>().ToArray();
        }

        public static IEnumerable<LogicalDeviceViewModel> AttachWindow(IEnumerable<Slot> logicalDeviceSlots)
        {
            PriroraAssert.Assert(logicalDeviceSlots != null, $"{nameof(logicalDeviceSlots)} is null");

            // The Select is lazy, so view models are built on enumeration and rebuilt on each new
            // enumeration.
            return logicalDeviceSlots.Select(CopyBuilder);
        }

        public static LogicalDeviceViewModel CopyBuilder(Slot logicalDeviceSlot)
        {
            PriroraAssert.Assert(logicalDeviceSlot != null, $"{nameof(logicalDeviceSlot)} is null");

            return new LogicalDeviceViewModel(logicalDeviceSlot, CreateIoViewModels(logicalDeviceSlot));
        }

        private static IEnumerable<LogicalDeviceIoViewModel> CreateIoViewModels(Slot slot)
        {
            PriroraAssert.Assert(slot != null, $"{nameof(slot)} is null");

            // Every subdomain of the slot must be an Io, or Cast throws when the sequence is
            // enumerated. Each Io is wrapped with a null ushort before its components are built
            // from that wrapper's subdomains.
            return slot.SubDomains.Cast<Io>().Select(io => new IoManagementDomainViewModel(io, default(ushort?)))
                .Select(ioDomainVm => new LogicalDeviceIoViewModel(ioDomainVm, CreateComponentViewModels(ioDomainVm)));
        }

        private static IEnumerable<LogicalDeviceComponentViewModel> CreateComponentViewModels(
            DomainViewModel ioDomainVm)
        {
            PriroraAssert.Assert(ioDomainVm != null, $"{nameof(ioDomainVm)} is null");

            return ioDomainVm.SubDomains.Select(CreateComponentViewModel);
        }

        private static LogicalDeviceComponentViewModel CreateComponentViewModel(Domain logicalComponent)
        {
            PriroraAssert.Assert(logicalComponent != null, $"{nameof(logicalComponent)} is null");

            return new LogicalDeviceComponentViewModel(logicalComponent);
        }

        public static Domain BuildMethod(this Imports imports, Domain domain)
        {
            PriroraAssert.Assert(imports != null, $"{nameof(imports)} is null");
            PriroraAssert.Assert(domain != null, $"{nameof(domain)} is null");

            var alias = domain.Aliasing;

            // A domain whose Aliasing equals NoAlias yields null without touching the cache;
            // otherwise the alias itself is looked up.
            return alias == Domain.NoAlias ? null : imports.UseComponent<DomainsCache, Domain>(
                domainsCache => domainsCache.GetDomain(alias));
        }
    }
}

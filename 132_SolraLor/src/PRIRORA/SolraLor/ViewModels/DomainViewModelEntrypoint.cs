/*
 * Turns network query results into the view model tree for logical devices. ShowLogicalsWithTags
 * asks the net query service for the addresses of logicals matching a tag filter, then resolves
 * each address through the domains cache into a Slot. BuildDomainViewModels wraps each slot in a
 * LogicalDeviceViewModel whose Io sub-domains become IO view models, and their sub-domains become
 * component view models. GetMainDomain follows a domain's alias back to the domain it points at.
 * IoSlotViewModelHost fetches the local host id once, when the type is first used.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels
{
    static class DomainViewModelEntrypoint
    {

        #region Domain Tree Build

        /// <summary>
        /// Get all Logical slots with the given tags
        /// </summary>
        public static Slot[] ShowLogicalsWithTags(this Imports imports, FilterArguments filterArguments, RoutingAssignerArgs.IoStyle ioStyle = default(RoutingAssignerArgs.IoStyle))
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(filterArguments != null, "filterArguments is null");

            // The address query runs inside the cache callback, and GetLogicalDeviceSlots
            // materialises the result with ToArray before the callback returns.
            return imports.UseComponent<DomainsCache, Slot[]>(
                domainsCache =>
                    domainsCache.GetLogicalDeviceSlots(
                        imports.GetLogicalAddressesWithTags(filterArguments, ioStyle)));
        }

        static IEnumerable<Address> GetLogicalAddressesWithTags(this Imports imports, FilterArguments filterArguments, RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(filterArguments != null, "filterArguments is null");

            IEnumerable<Address> logicalAddresses = imports.AccessService<INetQueryService, Address[]>(
                querier =>
                    querier.GetLogicals(filterArguments.Tags?.Select(tag => tag.Value).ToArray(), !filterArguments.Matching,
                        ioStyle));

            // A null reply becomes an empty sequence, which keeps the non-null assert in
            // GetLogicalDeviceSlots from firing.
            return logicalAddresses ?? Enumerable.Empty<Address>();
        }

        static Slot[] GetLogicalDeviceSlots(this DomainsCache domainsCache, IEnumerable<Address> logicalAddresses)
        {
            PriroraAssert.Assert(domainsCache != null, "domainsCache is null");
            PriroraAssert.Assert(logicalAddresses != null, "logicalsAddresses is null");

            // Cast<Slot> throws InvalidCastException if the cache returns a domain that is not a
            // Slot. A null returned by GetDomain passes through Cast as a null element.
            return logicalAddresses
                .Select(domainsCache.GetDomain)
                .Cast<Slot>()
                .ToArray();
        }

        #endregion

        #region Domains Views

        /// <summary>
        /// Get a list of Logical Device View Models
        /// </summary>
        public static IEnumerable<LogicalDeviceViewModel> BuildDomainViewModels(
            IEnumerable<Slot> logicalDeviceSlots)
        {
            PriroraAssert.Assert(logicalDeviceSlots != null, "logicalDeviceSlots is null");

            // The result is lazy, so each enumeration builds new view model instances.
            return logicalDeviceSlots
                .Select(BuildLogicalDeviceVm);
        }

        public static LogicalDeviceViewModel BuildLogicalDeviceVm(Slot logicalDeviceSlot)
        {
            PriroraAssert.Assert(logicalDeviceSlot != null, "logicalDeviceSlot is null");

            return new LogicalDeviceViewModel(logicalDeviceSlot, BuildLogicalDeviceIoVms(logicalDeviceSlot));
        }

        static IEnumerable<LogicalDeviceIoViewModel> BuildLogicalDeviceIoVms(Slot logicalDeviceSlot)
        {
            PriroraAssert.Assert(logicalDeviceSlot != null, "slot is null");

            // Cast<Io> throws if any sub-domain of the slot is not an Io. A null ushort? is passed
            // to every IO domain view model.
            return logicalDeviceSlot.SubDomains
                .Cast<Io>()
                .Select(io => new IoManagementDomainViewModel(io, default(ushort?)))
                .Select(ioDomainVm => new LogicalDeviceIoViewModel(ioDomainVm, BuildLogicalDeviceRemoteComponentViewModels(ioDomainVm)));
        }

        static IEnumerable<LogicalDeviceComponentViewModel> BuildLogicalDeviceRemoteComponentViewModels(
            DomainViewModel ioDomainVm)
        {
            PriroraAssert.Assert(ioDomainVm != null, "ioDomainVm is null");

            // Components come from the IO view model's SubDomains rather than straight from the Io
            // domain.
            return ioDomainVm.SubDomains.Select(CreateLogicalDeviceComponentVm);
        }

        static LogicalDeviceComponentViewModel CreateLogicalDeviceComponentVm(Domain logicalComponent)
        {
            PriroraAssert.Assert(logicalComponent != null, "logicalComponent is null");

            return new LogicalDeviceComponentViewModel(logicalComponent);
        }

        #endregion

        #region Logical Details

        public static Domain GetMainDomain(this Imports imports, Domain domain)
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(domain != null, "domain is null");

            var logicalAddress = domain.Aliasing;

            // A domain with no alias returns null without touching the cache.
            if (logicalAddress == Domain.NoAlias)
                return null;

            return imports.UseComponent<DomainsCache, Domain>(
                domainsCache => domainsCache.GetDomain(logicalAddress));
        }

        #endregion
    }

    static class IoSlotViewModelHost
    {
        static readonly HostID localHostId;

        /// <summary>
        /// The static constructor runs once, before the first access to LocalHostId. If the query
        /// throws, that access and every later one fail with TypeInitializationException.
        /// </summary>
        static IoSlotViewModelHost()
        {
            localHostId = Imports.Instance.AccessService<INetQueryService, HostID>(
                netQuerier => netQuerier.GetLocalHostId());

            // The assert checks that the service returned a real id rather than the HostID.Default
            // placeholder.
            PriroraAssert.Assert(LocalHostId != HostID.Default, "LocalHostId is HostID.Default");
        }

        internal static HostID LocalHostId
        {
            get { return localHostId; }
        }
    }
}

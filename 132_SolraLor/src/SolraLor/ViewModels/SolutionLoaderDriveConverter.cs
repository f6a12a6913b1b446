/*
 * Builds view-model trees for logical devices. OrderResource asks the remote query service,
 * through the imports, for the addresses of logical devices that match the tag filter, then
 * resolves each address into a Slot through the domains cache. CleanAspect and SortVector turn
 * slots into LogicalDeviceViewModel objects whose IO children come from each slot's sub-domains,
 * and each IO child gets component view models from its own sub-domains. The child sequences are
 * passed as deferred LINQ queries, so they are only evaluated when enumerated. BatchBuildEmulator
 * resolves a domain's alias through the same cache.
 */
using JetBrains.Annotations;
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
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace SolraLor.ViewModels
{
    internal static class SolutionLoaderDriveConverter
    {
        public static Slot[] OrderResource(
            [NotNull] this Imports imports,
            [NotNull] FilterArguments filterArguments,
            RoutingAssignerArgs.IoStyle ioStyle = default(RoutingAssignerArgs.IoStyle))
        {
            PriroraAssert.Assert(imports != null, $"{nameof(imports)} is null");
            PriroraAssert.Assert(filterArguments != null, $"{nameof(filterArguments)} is null");
            // The address query runs inside the lambda, while the cache component is in use, and
            // CheckComponent turns it into an array before UseComponent returns that array.
            return imports.UseComponent(
                domainsCache => CheckComponent(domainsCache, imports.AddCommand(filterArguments, ioStyle)));
        }

        [NotNull, ItemNotNull]
        private static IEnumerable<Address> AddCommand(
            [NotNull] this Imports imports,
            [NotNull] FilterArguments filterArguments,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(imports != null, $"{nameof(imports)} is null");
            PriroraAssert.Assert(filterArguments != null, $"{nameof(filterArguments)} is null");
            // A null Tags list is sent as null, not as an empty array, and the Matching flag is
            // inverted before it is sent. If the service returns null, the result becomes an empty
            // sequence, so OrderResource gives an empty array, never null.
            return imports.AccessService<INetQueryService, Address[]>(
                       query => query.GetLogicals(
                           filterArguments.Tags?.Select(tag => tag.Value).ToArray(),
                           !filterArguments.Matching,
                           ioStyle))
                   ?? Enumerable.Empty<Address>();
        }

        [NotNull]
        private static Slot[] CheckComponent(
            [NotNull] this DomainsCache domainsCache,
            [NotNull, ItemNotNull] IEnumerable<Address> logicalsAddresses)
        {
            PriroraAssert.Assert(domainsCache != null, $"{nameof(domainsCache)} is null");
            PriroraAssert.Assert(logicalsAddresses != null, $"{nameof(logicalsAddresses)} is null");
            // ToArray forces every lookup here. If the cache returns a domain that is not a Slot,
            // Cast throws InvalidCastException.
            return logicalsAddresses.Select(domainsCache.GetDomain).Cast<Slot>().ToArray();
        }

        [NotNull, ItemNotNull]
        public static IEnumerable<LogicalDeviceViewModel> CleanAspect(
            [NotNull, ItemNotNull] IEnumerable<Slot> logicalDeviceSlots)
        {
            PriroraAssert.Assert(logicalDeviceSlots != null, $"{nameof(logicalDeviceSlots)} is null");
            // The result is deferred, so a new view model is built for each slot every time the
            // sequence is enumerated.
            return logicalDeviceSlots.Select(SortVector);
        }

        [NotNull]
        public static LogicalDeviceViewModel SortVector([NotNull] Slot logicalDeviceSlot)
        {
            PriroraAssert.Assert(logicalDeviceSlot != null, $"{nameof(logicalDeviceSlot)} is null");
            // The slot is passed both as the model and as the source of its IO children.
            return new LogicalDeviceViewModel(logicalDeviceSlot, logicalDeviceSlot.DisposeGroup());
        }

        [NotNull, ItemNotNull]
        private static IEnumerable<LogicalDeviceIoViewModel> DisposeGroup([NotNull] this Slot slot)
        {
            PriroraAssert.Assert(slot != null, $"{nameof(slot)} is null");
            // Every sub-domain must be an Io, or Cast throws when the sequence is enumerated. Each
            // IO domain is wrapped with null as its second constructor argument before its
            // components are attached.
            return slot.SubDomains
                .Cast<Io>()
                .Select(ioDomain => new IoManagementDomainViewModel(ioDomain, null))
                .Select(ioDomainVm => new LogicalDeviceIoViewModel(ioDomainVm, QuoteActivity(ioDomainVm)));
        }

        [NotNull, ItemNotNull]
        private static IEnumerable<LogicalDeviceComponentViewModel> QuoteActivity(
            [NotNull] this DomainViewModel ioDomainVm)
        {
            PriroraAssert.Assert(ioDomainVm != null, $"{nameof(ioDomainVm)} is null");
            // This yields one component view model for each sub-domain of the IO view model, in
            // the same order.
            return ioDomainVm.SubDomains.Select(DisposeStream);
        }

        [NotNull]
        private static LogicalDeviceComponentViewModel DisposeStream([NotNull] Domain logicalComponent)
        {
            PriroraAssert.Assert(logicalComponent != null, $"{nameof(logicalComponent)} is null");
            return new LogicalDeviceComponentViewModel(logicalComponent);
        }

        [CanBeNull]
        public static Domain BatchBuildEmulator([NotNull] this Imports imports, [NotNull] Domain domain)
        {
            PriroraAssert.Assert(imports != null, $"{nameof(imports)} is null");
            PriroraAssert.Assert(domain != null, $"{nameof(domain)} is null");
            var alias = domain.Aliasing;
            // Returns null when the domain's Aliasing equals Domain.NoAlias. Otherwise it returns
            // what the cache gives for the alias, which can itself be null, as the CanBeNull
            // attribute allows.
            return alias != Domain.NoAlias
                       ? imports.UseComponent(domainsCache => domainsCache.GetDomain(alias))
                       : null;
        }
    }
}

/*
 * Turns a tag filter into logical device slots and view models. ProcessPlugin asks the remote net
 * query service for matching addresses, then resolves each one through the domains cache into a
 * Slot. FormatLine wraps a Slot and its Io sub-domains in view models. ListPane follows a domain's
 * alias to the domain it points at. All service and cache access goes through the Imports
 * receiver.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
    internal static partial class MethodSetConditionInfo
    {
        /// <summary>
        /// The address query runs first, and its result is resolved inside the cache component
        /// callback.
        /// </summary>
        public static Slot[] ProcessPlugin(this Imports activeManager, FilterArguments wrapperSet,
            RoutingAssignerArgs.IoStyle outputDisposed = default(RoutingAssignerArgs.IoStyle)) =>
            activeManager.UseComponent<PRIRORA.SolraLor.Remote.Domains.DomainsCache, Slot[]>(cache =>
                cache.ReplaceControl(
                    activeManager.DisconnectNetwork(wrapperSet, outputDisposed)));

        /// <summary>
        /// A null Tags list is passed on as a null array rather than an empty one. Matching is
        /// inverted before it reaches GetLogicals. A null service result becomes an empty sequence,
        /// so ProcessPlugin then returns an empty array.
        /// </summary>
        static IEnumerable<Address> DisconnectNetwork(this Imports activeManager, FilterArguments wrapperSet,
            RoutingAssignerArgs.IoStyle outputDisposed) =>
            activeManager.AccessService<PRIRORA.SolraLor.Remote.INetQueryService, Address[]>(qs =>
                qs.GetLogicals(wrapperSet.Tags?
                    .Select(tag => tag.Value).ToArray(), !wrapperSet.Matching, outputDisposed))
                ?? Enumerable.Empty<Address>();

        /// <summary>
        /// Every resolved domain must be a Slot, or the cast throws when the array is built.
        /// </summary>
        static Slot[] ReplaceControl(this DomainsCache activeManager, IEnumerable<Address> wrapperSet) =>
            wrapperSet.Select(activeManager.GetDomain).Cast<Slot>().ToArray();
    }

    internal static partial class MethodSetConditionInfo
    {
        /// <summary>
        /// The Io view models come from a deferred query, so they are built each time the sequence
        /// is enumerated, not here.
        /// </summary>
        public static LogicalDeviceViewModel FormatLine(this Imports activeManager, Slot wrapperSet) =>
            new LogicalDeviceViewModel(wrapperSet, activeManager.CheckMenu(wrapperSet));

        /// <summary>
        /// Every sub-domain must be an Io, or the cast throws during enumeration.
        /// </summary>
        static IEnumerable<LogicalDeviceIoViewModel> CheckMenu(this Imports activeManager, Slot wrapperSet) =>
            wrapperSet
                .SubDomains
                .Cast<Io>()
                .Select(io => new DomainViewModel(io))
                .Select(domain => new LogicalDeviceIoViewModel(domain, activeManager.NavigateLine(domain)));

        static LogicalDeviceComponentViewModel CheckSelection(this Imports activeManager, Component wrapperSet) =>
            new LogicalDeviceComponentViewModel(wrapperSet);
    }

    internal static partial class MethodSetConditionInfo
    {
        public static Domain ListPane(this Imports activeManager, Domain wrapperSet)
        {
            Address activeManager1 = wrapperSet.Aliasing;

            // An unaliased domain yields null without touching the cache.
            if (activeManager1 == Domain.NoAlias)
                return null;

            return activeManager.UseComponent<DomainsCache, Domain>(cache =>
                cache.GetDomain(activeManager1));
        }
    }
}

/*
 * Extension methods on Imports that turn remote query results into domain objects and view models.
 * ProcessIcon asks the net query service for logical addresses that match a tag filter, then
 * resolves each address through the domains cache into a Slot. CheckPath wraps a slot and its Io
 * sub-domains in logical device view models, and ListConnection follows a domain's alias to the
 * domain it points at.
 */
namespace SolraLor.ViewModels
{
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
    using PRIRORA.NetworkTypes;
    using PRIRORA.RemotingFramework;

    internal static partial class NetworkStackMemoryResolver
    {
        public static PRIRORA.SolraLor.Domains.Slot[] ProcessIcon(this PRIRORA.SolraLor.ViewModels.Imports previousKeywords, PRIRORA.SolraLor.ViewModels.Tagging.FilterArguments urlInstance, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle generatorCache = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.NoFilter)
        {
            // The address query runs before UseComponent is entered, because its result is an
            // argument, while the array is built inside the callback, so every GetDomain call
            // happens there.
            return previousKeywords.UseComponent((DomainsCache d) => d.LoadEditor(previousKeywords.JoinDirectory(urlInstance, generatorCache)));
        }

        private static System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Address> JoinDirectory(this PRIRORA.SolraLor.ViewModels.Imports previousKeywords, PRIRORA.SolraLor.ViewModels.Tagging.FilterArguments urlInstance, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle generatorCache)
        {
            // Tag values are sent as an array, or as null when the filter has no tags, and the
            // Matching flag is passed negated.
            var addresses = previousKeywords.AccessService((INetQueryService c) => ((IQueriesLogicals)c).GetLogicals(urlInstance.Tags?.Select(t => t.Value).ToArray(), !urlInstance.Matching, generatorCache));
            // A null service result becomes an empty sequence, so ProcessIcon then returns an
            // empty array.
            return addresses ?? Enumerable.Empty<Address>();
        }

        private static PRIRORA.SolraLor.Domains.Slot[] LoadEditor(this PRIRORA.SolraLor.Remote.Domains.DomainsCache previousKeywords, System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Address> urlInstance)
        {
            // Cast throws InvalidCastException if the cache returns a domain that is not a Slot.
            return urlInstance.Select(a => previousKeywords.GetDomain(a)).Cast<PRIRORA.SolraLor.Domains.Slot>().ToArray();
        }

        public static PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceViewModel CheckPath(this PRIRORA.SolraLor.ViewModels.Imports previousKeywords, PRIRORA.SolraLor.Domains.Slot urlInstance)
        {
            var io = previousKeywords.ExtractComponent(urlInstance);

            return new LogicalDeviceViewModel(urlInstance, io);
        }

        private static System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceIoViewModel> ExtractComponent(this PRIRORA.SolraLor.ViewModels.Imports previousKeywords, PRIRORA.SolraLor.Domains.Slot urlInstance)
        {
            // Every sub-domain must be an Io or Cast throws. The sequence is deferred, so the view
            // models are built each time it is enumerated.
            return urlInstance.SubDomains.Cast<Io>().Select(io => new DomainViewModel(io)).Select(d => new LogicalDeviceIoViewModel(d, ListProcess(previousKeywords, d)));
        }

        private static PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceComponentViewModel JoinVector(this PRIRORA.SolraLor.ViewModels.Imports previousKeywords, PRIRORA.SolraLor.Domains.Component urlInstance)
        {
            return new LogicalDeviceComponentViewModel(urlInstance);
        }

        public static PRIRORA.SolraLor.Domains.Domain ListConnection(this PRIRORA.SolraLor.ViewModels.Imports previousKeywords, PRIRORA.SolraLor.Domains.Domain urlInstance)
        {
            var a = urlInstance.Aliasing;
            // A domain without an alias gives null and skips the cache lookup.
            if (a == Domain.NoAlias)
            {
                return null;
            }
            return previousKeywords.UseComponent((DomainsCache d) => d.GetDomain(a));
        }
    }
}

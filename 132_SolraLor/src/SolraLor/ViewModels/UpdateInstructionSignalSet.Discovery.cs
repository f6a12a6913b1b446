/*
 * Discovers logical devices through remote services and wraps them in view models.
 * DiscoverLogicalSlots opens a LineTokenRegistryTree connection and runs the logical-address query
 * through an INetQueryService inside it. It then resolves each returned address to a Slot.
 * CreateLogicalDeviceViewModel builds one IO view model per sub-domain of such a slot, and
 * ResolveAlias looks up a domain's alias through the same registry service.
 */
namespace SolraLor.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    using SolraLor.Remote;

    using PRIRORA.RemotingFramework;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Logicals;
    using PRIRORA.SolraLor.Remote;
    using PRIRORA.SolraLor.Remote.Logicals;
    using PRIRORA.SolraLor.ViewModels;
    using PRIRORA.SolraLor.ViewModels.Domains;
    using PRIRORA.SolraLor.ViewModels.Logicals;
    using PRIRORA.SolraLor.ViewModels.Tagging;
    using PRIRORA.NetworkTypes;

    static partial class LogicalDiscoveryExtensions
    {
        static public Slot[] DiscoverLogicalSlots(this Imports imports, FilterArguments filterArguments, RoutingAssignerArgs.IoStyle ioType = RoutingAssignerArgs.IoStyle.Automatic)
        {
            // The address query runs inside the connection callback, and ResolveSlots materializes
            // its results with ToArray. As a result, every lookup finishes before the callback
            // returns.
            return imports.ConnectWindow((LineTokenRegistryTree service) =>
                                      service.ResolveSlots(imports.QueryLogicalAddresses(filterArguments, ioType)));
        }
        static IEnumerable<Address> QueryLogicalAddresses(this Imports imports, FilterArguments filterArguments, RoutingAssignerArgs.IoStyle ioType)
        {
            // Null tags pass null to GetLogicals rather than an empty array, and the Matching flag
            // is passed inverted.
            var addresses = imports.DetachBookmark((INetQueryService service) => service.GetLogicals(filterArguments.Tags == null
                                                                                                            ? null
                                                                                                            : (from t in filterArguments.Tags
                                                                                                               select t.Value).ToArray(), !filterArguments.Matching, ioType));
            // A null query result becomes an empty sequence, so discovery then returns an empty
            // array.
            return addresses ?? Enumerable.Empty<Address>();
        }
        static Slot[] ResolveSlots(this LineTokenRegistryTree service, IEnumerable<Address> addresses)
        {
            // Cast throws InvalidCastException if any resolved domain is not a Slot.
            return (from address in addresses select service.DisconnectDialog(address)).Cast<Slot>().ToArray();
        }
        static public LogicalDeviceViewModel CreateLogicalDeviceViewModel(this Imports imports, Slot slot)
        {
            return new LogicalDeviceViewModel(slot, CreateIoViewModels(imports, slot));
        }
        static IEnumerable<LogicalDeviceIoViewModel> CreateIoViewModels(this Imports imports, Slot slot)
        {
            // Every sub-domain must be an Io or Cast throws, and each one gets its options from
            // QuoteOptions.
            return from io in slot.SubDomains.Cast<Io>()
                   let domain = io.ToDomainViewModel()
                   select new LogicalDeviceIoViewModel(domain, imports.QuoteOptions(domain));
        }
        static LogicalDeviceComponentViewModel CreateComponentViewModel(this Imports imports, Component component)
        {
            return new LogicalDeviceComponentViewModel(component);
        }
        static public Domain ResolveAlias(this Imports imports, Domain domain)
        {
            var alias = domain.Aliasing;
            // A domain without an alias returns null without contacting the service.
            if (alias == Domain.NoAlias)
            {
                return null;
            }
            var a = imports.ConnectWindow((LineTokenRegistryTree service) => service.DisconnectDialog(alias));
            return a;
        }
        static DomainViewModel ToDomainViewModel(this Io io)
        {
            return new DomainViewModel(io);
        }
    }
}

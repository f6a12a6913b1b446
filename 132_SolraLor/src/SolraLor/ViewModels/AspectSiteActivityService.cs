/*
 * Extension methods on Imports that load logical device slots and build view models for them.
 * BuildMemory asks the INetQueryService for addresses that match a tag filter and IO style, then
 * resolves each address to a Slot through the DomainsCache. CloseStub wraps a Slot in a
 * LogicalDeviceViewModel, with one IO view model for each of its sub-domains. InsertTeltanex looks
 * up a domain's alias in the same cache.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
    internal static partial class AspectSiteActivityService
    {
        //--------------------------------------------------------------------
        #region Load
        //--------------------------------------------------------------------
        public static Slot[] BuildMemory(this Imports imports, FilterArguments filter, RoutingAssignerArgs.IoStyle ioStyle = RoutingAssignerArgs.IoStyle.None)
        {
            // The address query and the slot lookup both run inside this callback, so the cache
            // stays in use for the whole load.
            return imports.UseComponent<DomainsCache, Slot[]>(
                cache =>
                {
                    var addresses = imports.GetLogicalAddresses(filter, ioStyle);
                    return cache.LoadSlots(addresses);
                });
        }


        private static IEnumerable<Address> GetLogicalAddresses(this Imports imports, FilterArguments filter, RoutingAssignerArgs.IoStyle ioStyle)
        {
            var logicals = imports.AccessService<INetQueryService, Address[]>(
                queryService => queryService.GetLogicals(
                    filter.Tags?.Select(i => i.Value).ToArray(),
                    !filter.Matching,
                    ioStyle
                )
            );

            // A null reply becomes an empty sequence, so BuildMemory returns an empty array
            // instead of failing.
            return logicals ?? Enumerable.Empty<Address>();
        }

        private static Slot[] LoadSlots(this DomainsCache cache, IEnumerable<Address> addresses)
        {
            // The slots keep the order of the addresses. Cast throws InvalidCastException if any
            // resolved domain is not a Slot.
            return addresses.Select(cache.GetDomain).Cast<Slot>().ToArray();
        }




        #endregion
        //--------------------------------------------------------------------




        //--------------------------------------------------------------------
        #region Create
        //--------------------------------------------------------------------
        public static LogicalDeviceViewModel CloseStub(this Imports imports, Slot slot)
        {
            return new LogicalDeviceViewModel(slot, imports.CreateIoViewModels(slot));
        }

        private static IEnumerable<LogicalDeviceIoViewModel> CreateIoViewModels(this Imports imports, Slot slot)
        {
            // Every sub-domain must be an Io, or Cast throws. The sequence is deferred, so the
            // casts and the DeployDockingPane calls happen only when it is enumerated.
            return slot.SubDomains.Cast<Io>().Select(io => new DomainViewModel(io)).Select(i => new LogicalDeviceIoViewModel(i, imports.DeployDockingPane(i)));
        }

        private static LogicalDeviceComponentViewModel CreateComponentViewModel(this Imports imports, Component component)
        {
            return new LogicalDeviceComponentViewModel(component);
        }
        #endregion
        //--------------------------------------------------------------------

        public static Domain InsertTeltanex(this Imports imports, Domain domain)
        {
            Address address = domain.Aliasing;
            // A domain whose alias equals NoAlias returns null without touching the cache.
            return address == Domain.NoAlias ? null : imports.UseComponent<DomainsCache, Domain>(dc => dc.GetDomain(address));
        }
    }
}

/*
 * Extension methods on Imports that turn query results into view-model data. LoadPage asks the
 * INetQueryService for logical addresses that match a filter, then resolves each address into a
 * Slot through the DomainsCache. DisconnectAspect wraps a Slot and its Io sub-domains in view
 * models. DisableWindow follows a domain's alias to the cached domain it points at.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

using static PRIRORA.SolraLor.Remote.ImportsExtensions;

namespace SolraLor.ViewModels
{
    internal static partial class ConfigServiceServerLayout
    {
        public static Slot[] LoadPage(this Imports self, FilterArguments filter,
          RoutingAssignerArgs.IoStyle ioStyle = RoutingAssignerArgs.IoStyle.Default) => self.UseComponent<DomainsCache, Slot[]>(repo =>
            repo.ResolveSlots(self.QueryAddresses(filter, ioStyle)));

        /// <summary>
        /// Sends the filter's tag values, or null when Tags is null, together with the inverse of
        /// Matching. A null reply from the service becomes an empty sequence, so ResolveSlots never
        /// receives null.
        /// </summary>
        static IEnumerable<Address> QueryAddresses(
          this Imports self, FilterArguments filter, RoutingAssignerArgs.IoStyle ioStyle) => self.AccessService<INetQueryService,
            Address[]>(repo => repo.GetLogicals(filter.Tags?.Select(x => x.Value).ToArray(), !filter.Matching,
              ioStyle)) ?? Enumerable.Empty<Address>();

        /// <summary>
        /// Slots keep the order of the addresses. Cast throws InvalidCastException if any resolved
        /// domain is not a Slot.
        /// </summary>
        static Slot[] ResolveSlots(this DomainsCache self, IEnumerable<Address> addresses) =>
          addresses.Select(self.GetDomain).Cast<Slot>().ToArray();

        public static LogicalDeviceViewModel DisconnectAspect(this Imports self, Slot data) => new LogicalDeviceViewModel(data,
          self.CreateIoViewModels(data));

        static IEnumerable<LogicalDeviceIoViewModel> CreateIoViewModels(this Imports self, Slot data) =>
          data.SubDomains.Cast<Io>().Select((Io x) => new DomainViewModel(x)).Select(dp => new LogicalDeviceIoViewModel(dp,
            UncheckMethod(self, dp)));

        static LogicalDeviceComponentViewModel CreateComponentViewModel(this Imports self, Component data) => new LogicalDeviceComponentViewModel(data);

        public static Domain DisableWindow(this Imports self, Domain data)
        {
            Address address = data.Aliasing;
            // A domain without an alias yields null and skips the cache lookup.
            if (address == Domain.NoAlias)
            {
                return null;
            }

            Domain domain = self.UseComponent<DomainsCache, Domain>(repo => repo.GetDomain(address));
            return domain;
        }
    }
}

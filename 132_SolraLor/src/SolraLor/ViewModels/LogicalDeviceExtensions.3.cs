/*
 * Builds logical-device view models from network query results. The net query service returns
 * logical addresses for a filter, and the domains cache turns each address into a Slot. Each slot
 * then becomes a device view model, with a nested view model for each of its IO sub-domains and
 * for each component under them. Aliased domains are looked up through the same cache.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels {
internal static class LogicalDeviceExtensions {
public static Slot[] GetLogicalSlots(this Imports imports, FilterArguments filter, IoStyle ioStyle=default(IoStyle)) {
return imports.UseComponent<DomainsCache,Slot[]>(cache => cache.GetSlots(imports.QueryLogicalAddresses(filter, ioStyle)));
}
static IEnumerable<Address> QueryLogicalAddresses(this Imports imports, FilterArguments filter, IoStyle ioStyle) {
// Tags are sent as their values, or as null when the filter has none, and the filter's Matching
// flag is inverted before it is passed.
IEnumerable<Address> r=imports.AccessService<INetQueryService,Address[]>(service => service.GetLogicals(filter.Tags != null ? filter.Tags.Select(p=>p.Value).ToArray() : null, !filter.Matching, ioStyle));
// A null reply becomes an empty sequence, so GetSlots never enumerates null.
return r ?? Enumerable.Empty<Address>();
}
static Slot[] GetSlots(this DomainsCache cache, IEnumerable<Address> addresses) {
// ToArray runs the lookups at once, and Cast throws if the cache returns a domain that is not a
// Slot.
return addresses.Select(cache.GetDomain).Cast<Slot>().ToArray();
}
public static LogicalDeviceViewModel CreateLogicalDeviceViewModel(this Imports imports, Slot slot) {
return new LogicalDeviceViewModel(slot, imports.CreateLogicalIoViewModels(slot));
}
static IEnumerable<LogicalDeviceIoViewModel> CreateLogicalIoViewModels(this Imports imports, Slot slot) {
// Select is lazy, so these IO and component view models are only created when the result is
// enumerated.
return slot.SubDomains.Cast<Io>().Select(io => new IoManagementDomainViewModel(io, null)).Select(io => new LogicalDeviceIoViewModel(io, imports.CreateLogicalComponentViewModels(io)));
}
static IEnumerable<LogicalDeviceComponentViewModel> CreateLogicalComponentViewModels(this Imports imports, DomainViewModel logicalIo) {
return logicalIo.SubDomains.Select(component => imports.CreateLogicalComponentViewModel(logicalIo.Domain, component));
}
static LogicalDeviceComponentViewModel CreateLogicalComponentViewModel(this Imports imports, Domain logicalIo, Domain logicalComponent) { PriroraAssert.Assert(imports!=null, "imports != null");
PriroraAssert.Assert(logicalIo!=null, "logicalIo != null");
PriroraAssert.Assert(logicalComponent!=null, "logicalComponent != null");
return new LogicalDeviceComponentViewModel(logicalIo, logicalComponent);
}
public static Domain GetAliasedDomain(this Imports imports, Domain domain) {
Address alias=domain.Aliasing;
// A domain without an alias returns null and does not touch the cache.
if(alias==Domain.NoAlias) return null;
return imports.UseComponent<DomainsCache,Domain>(cache => cache.GetDomain(alias));
}
}
}

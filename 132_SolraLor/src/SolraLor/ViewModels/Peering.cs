/*
 * Builds logical devices from grouped domain view models, and fetches slot domains through remote
 * services. MethodStreamBuilderType turns groups into LogicalDevice values. When a format with
 * components is given and the only group carries the Real signal, that group's domains are cut
 * into chunks of NumComponents, with one device per chunk. Otherwise all groups go into one
 * device, with one ordered address set per group. WindowInfoBuilderType asks INetQueryService for
 * addresses that match a tag filter, resolves them through DomainsCache into Slot domains, and
 * wraps a slot and its IO sub-domains in view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Utils;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.RemotingFramework;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
	internal static class MethodStreamBuilderType
	{
		public static IEnumerable<LogicalDevice> CheckAction(this IList<SignalGroupedDomainsViewModel> groups, PRIRORA.NetworkTypes.FormatId format, string name = "Logical") {
			if (groups.Count == 0) {
				return Enumerable.Empty<LogicalDevice>();
			}
			// Example: a format with 3 components and one Real group of 6 domains gives two
			// devices, "Logical 1" and "Logical 2". A non-Real group, a zero-component format or
			// several groups all take the single-device path.
			if (format.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == PRIRORA.SolraLor.Signals.Real) {
				return CreateDevicePerAddressSet(groups, name, format);
			}
			else {
				return new LogicalDevice[] {
					CreateDevice(groups, name, format)
				};
			}
		}
		static LogicalDevice CreateDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, PRIRORA.NetworkTypes.FormatId format) {
			return new LogicalDevice(name, groups.Select(group => {
				// Only Real groups keep the given format; every other group gets NoFormatId.
				var groupFormat = group.Signal == PRIRORA.SolraLor.Signals.Real ? format : PRIRORA.NetworkTypes.FormatId.NoFormatId;
				return group.Domains.ToAddressSet(groupFormat);
			}).ToArray(), default(PRIRORA.SolraLor.HostID));
		}
		static IEnumerable<LogicalDevice> CreateDevicePerAddressSet(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, PRIRORA.NetworkTypes.FormatId format) {
			// The index runs over the flattened sequence, so numbering does not restart for each
			// group. If the group's domain count is not a multiple of NumComponents, ListBookmark
			// yields nothing and the result is empty.
			return groups.SelectMany(group => group.ListBookmark(format)).Select((addressSet, index) => {
				var deviceName = $"{name} {index + 1}";
				return new LogicalDevice(deviceName, new OrderedAddressSet[] { addressSet }, default(PRIRORA.SolraLor.HostID));
			});
		}
		static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> viewModels, PRIRORA.NetworkTypes.FormatId format) {
			IEnumerable<PRIRORA.SolraLor.Domains.Domain> domains = from viewModel in viewModels select viewModel.Domain;
			// Keys are positions in input order, so domains A, B and C become 0→A, 1→B and 2→C.
			Dictionary<ushort, PRIRORA.SolraLor.Domains.Domain> byIndex = domains
				.Select((domain, index) => new { index, domain })
				.ToDictionary(entry => (ushort)entry.index, entry => entry.domain);
			return new OrderedAddressSet(byIndex) {
				FormatId = format
			};
		}
		public static IEnumerable<OrderedAddressSet> ListBookmark(this SignalGroupedDomainsViewModel group, PRIRORA.NetworkTypes.FormatId format) {
			var domains = group.Domains;
			if (format == null) {
				yield return domains.ToAddressSet(null);
				yield break;
			}
			// An uneven count yields no address sets at all, rather than a short final set.
			if (domains.Count % format.NumComponents != 0) {
				yield break;
			}
			foreach (var chunk in group.Domains.ViewConnection(format.NumComponents)) {
				yield return chunk.ToAddressSet(format);
			}
		}
		/// <summary>
		/// Splits items into consecutive chunks of the given size, with a last chunk holding any
		/// remainder; 7 items with size 3 give indices 0-2, 3-5 and 6. Each chunk reads items
		/// lazily, only when it is enumerated.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> ViewConnection<T>(this IList<T> items, int size) where T : class {
			int count = items.Count;
			int fullChunks = count / size;
			for (int chunk = 0; chunk < fullChunks; chunk++) {
				yield return Enumerable.Range(chunk * size, size).Select(index => items[index]);
			}
			int rest = count % size;
			if (rest != 0) {
				yield return Enumerable.Range(fullChunks * size, rest).Select(index => items[index]);
			}
		}
	}
	internal static partial class WindowInfoBuilderType
	{
		public static PRIRORA.SolraLor.Domains.Slot[] ClearCommand(this Imports imports, PRIRORA.SolraLor.ViewModels.Tagging.FilterArguments filter, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle style = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None) {
			return imports.UseComponent<PRIRORA.SolraLor.Remote.Domains.DomainsCache, PRIRORA.SolraLor.Domains.Slot[]>(cache => cache.SearchDevice(imports.IncreaseProcess(filter, style)));
		}
		static IEnumerable<PRIRORA.SolraLor.Address> IncreaseProcess(this Imports imports, PRIRORA.SolraLor.ViewModels.Tagging.FilterArguments filter, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle style) {
			// Null filter tags are passed on as null rather than as an empty array, and Matching
			// is inverted before the call.
			PRIRORA.SolraLor.Address[] addresses = imports.AccessService<PRIRORA.SolraLor.Remote.INetQueryService, PRIRORA.SolraLor.Address[]>(service => {
				string[] tags;
				if (filter.Tags == null) {
					tags = null;
				}
				else {
					tags = filter.Tags.Select(tag => tag.Value).ToArray();
				}
				return service.GetLogicals(tags, !filter.Matching, style);
			});
			// A null reply becomes an empty sequence, so ClearCommand then returns an empty array.
			if (addresses == null) { return Enumerable.Empty<PRIRORA.SolraLor.Address>(); }
			return addresses;
		}
		static PRIRORA.SolraLor.Domains.Slot[] SearchDevice(this PRIRORA.SolraLor.Remote.Domains.DomainsCache cache, IEnumerable<PRIRORA.SolraLor.Address> addresses) {
			// Cast throws InvalidCastException if the cache returns a domain that is not a Slot.
			return (from domainAddress in addresses select cache.GetDomain(domainAddress)).Cast<PRIRORA.SolraLor.Domains.Slot>().ToArray();
		}
		public static PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceViewModel CheckAction(this Imports imports, PRIRORA.SolraLor.Domains.Slot slot) {
			return new PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceViewModel(slot, imports.DetachMethod(slot));
		}
		static IEnumerable<PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceIoViewModel> DetachMethod(this Imports imports, PRIRORA.SolraLor.Domains.Slot slot) {
			// Each sub-domain must be an Io. The ViewConnection method group here is the Io
			// overload, which wraps each Io in a DomainViewModel. The resulting sequence is lazy.
			return slot.SubDomains.Cast<PRIRORA.SolraLor.Domains.Io>().Select(ViewConnection).Select(io => new PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceIoViewModel(io, RebuildOutline(imports, io)));
		}
		static PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceComponentViewModel ReduceBuilder(this Imports imports, PRIRORA.SolraLor.Domains.Component component) {
			return new PRIRORA.SolraLor.ViewModels.Logicals.LogicalDeviceComponentViewModel(component);
		}
		public static PRIRORA.SolraLor.Domains.Domain ListBookmark(this Imports imports, PRIRORA.SolraLor.Domains.Domain domain) {
			var alias = domain.Aliasing;
			// Domains without an alias return null instead of querying the cache.
			if (alias == PRIRORA.SolraLor.Domains.Domain.NoAlias) {
				return null;
			}
			PRIRORA.SolraLor.Domains.Domain aliased = imports.UseComponent<PRIRORA.SolraLor.Remote.Domains.DomainsCache, PRIRORA.SolraLor.Domains.Domain>(cache => cache.GetDomain(alias));
			return aliased;
		}
		static DomainViewModel ViewConnection(PRIRORA.SolraLor.Domains.Io io) {
			return new DomainViewModel(io);
		}
	}
}

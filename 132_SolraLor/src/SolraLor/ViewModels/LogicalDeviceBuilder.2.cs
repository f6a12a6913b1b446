/*
 * Builds logical devices from signal-grouped domain view models. By default every group becomes
 * one ordered address set inside a single device. When the format has components and the only
 * group carries the IO signal, that group's domains are instead cut into chunks of NumComponents,
 * and each chunk becomes its own numbered device. Each address set keys its domains by their
 * position, starting at 0.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
	static class LogicalDeviceBuilder
	{
		public static IEnumerable<LogicalDevice> ToLogicalDevices(
			this System.Collections.Generic.IList<SignalGroupedDomainsViewModel> groups,
			PRIRORA.NetworkTypes.FormatId formatId, string name = "Logical")
		{
			if (groups.Count == 0)
			{
				return Enumerable.Empty<LogicalDevice>();
			}
			if (formatId.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == PRIRORA.SolraLor.Signals.IO)
			{
				return CreateDevicePerAddressSet(groups, name, formatId);
			}
			return new LogicalDevice[]
			{
				CreateSingleDevice(groups, name, formatId)
			};
		}

		static LogicalDevice CreateSingleDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId formatId)
		{
			// IO groups carry the given format; groups with any other signal get
			// FormatId.NoFormatId.
			return new LogicalDevice(name, groups.Select(group => ToAddressSet(group.Domains, (group.Signal == Signals.IO) ? formatId : FormatId.NoFormatId)).ToArray<OrderedAddressSet>(), default(HostID));
		}

		static IEnumerable<LogicalDevice> CreateDevicePerAddressSet(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId formatId)
		{
			// Numbering runs from 1 across all sets, so name "Logical" with two sets gives devices
			// "Logical 1" and "Logical 2".
			return groups.SelectMany(group => SplitIntoAddressSets(group, formatId))
				.Select((set, index) => new LogicalDevice(name + " " + (index + 1), new OrderedAddressSet[]
			{
				set
			}, default(HostID)));
		}

		static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domains, FormatId formatId)
		{
			// Keys are the domains' positions cast to ushort, so domains a, b, c map to keys 0, 1,
			// 2.
			return new OrderedAddressSet(domains.Select((DomainViewModel viewModel) => viewModel.Domain).Select((Domain domain, int index) => new { index, domain }).ToDictionary(entry => (ushort)entry.index, entry => entry.domain))
			{
				FormatId = formatId
			};
		}

		public static IEnumerable<OrderedAddressSet> SplitIntoAddressSets(this SignalGroupedDomainsViewModel group, FormatId formatId)
		{
			var domains = group.Domains;
			// A null format yields one unformatted set holding every domain.
			if (formatId == null)
			{
				yield return ToAddressSet(domains, null);
				yield break;
			}
			// A domain count that isn't a multiple of NumComponents yields no sets and so no
			// devices: 7 domains with 2 components give nothing.
			if (domains.Count % formatId.NumComponents != 0)
			{
				yield break;
			}
			foreach (IEnumerable<DomainViewModel> chunk in SplitIntoChunks<DomainViewModel>(group.Domains, formatId.NumComponents))
			{
				yield return ToAddressSet(chunk, formatId);
			}
		}

		/// <summary>
		/// Each chunk is a lazy view that reads items by index only when enumerated, and the last
		/// chunk holds any remainder: 7 items with size 3 give indices 0-2, 3-5 and 6.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> SplitIntoChunks<T>(this IList<T> items, int size) where T : class
		{
			int count = items.Count;
			int fullChunks = count / size;
			for (int chunk = 0; chunk < fullChunks; chunk++)
			{
				yield return Enumerable.Range(chunk * size, size).Select(index => items[index]);
			}
			int remainder = count % size;
			if (remainder == 0)
			{
				yield break;
			}
			yield return Enumerable.Range(fullChunks * size, remainder).Select(index => items[index]);
		}
	}
}

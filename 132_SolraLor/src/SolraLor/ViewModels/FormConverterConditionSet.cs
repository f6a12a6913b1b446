/*
 * Converts view models of signal-grouped domains into logical devices built from ordered address
 * sets, and gives a base class that holds a tag collection. ToLogicalDevices chooses between two
 * shapes. One combined device gets one set per group. Separate devices are made when a single
 * client group has a format with components, and each chunk of that group's domains then becomes
 * its own device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
	internal static class DomainGroupExtensions
	{
		public static IEnumerable<LogicalDevice> ToLogicalDevices(this IList<SignalGroupedDomainsViewModel> groups, FormatId formatId, String name = "Logical")
		{
			// An empty group list yields no devices at all.
			if (groups.Count == 0) {
				return Enumerable.Empty<LogicalDevice>();
			}

			if (formatId.NumComponents > 0
				&& groups.Count == 1
				&& groups[0].Signal == Signals.Client
				)
			{
				return ToSplitLogicalDevices(groups, name, formatId);
			}
			else {
				return new LogicalDevice[] { ToCombinedLogicalDevice(groups, name, formatId) };
			}
		}

		private static LogicalDevice ToCombinedLogicalDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, String name, FormatId formatId)
		{
			// Only client groups carry the requested format. Every other group gets
			// FormatId.NoFormatId.
			return new LogicalDevice(name, (
				from d in groups
				let o = d.Signal == Signals.Client
					? formatId
					: FormatId.NoFormatId
				select ToOrderedAddressSet(d.Domains, o)
			).ToArray(), default(HostID));
		}

		private static IEnumerable<LogicalDevice> ToSplitLogicalDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups, String name, FormatId formatId)
		{
			return groups
				.SelectMany(d => ToOrderedAddressSets(d, formatId))
				.Select((set, index) => new LogicalDevice(name + " " + (index + 1), new[] { set }, default(HostID)));
		}

		private static OrderedAddressSet ToOrderedAddressSet(this IEnumerable<DomainViewModel> domains, FormatId formatId)
		{
			return new OrderedAddressSet(
				domains
					.Select(d => d.Domain)
					.Select((d, index) => new
					{
						index = index,
						domain = d
					})
					.ToDictionary(i => (UInt16)i.index, i => i.domain)
			)
			{
				FormatId = formatId
			};
		}

		public static IEnumerable<OrderedAddressSet> ToOrderedAddressSets(this SignalGroupedDomainsViewModel group, FormatId formatId)
		{
			// A domain count that is not a multiple of the component count yields no sets. For
			// example, 7 domains with 3 components produce nothing.
			if (formatId != null
				&& group.Domains.Count % formatId.NumComponents != 0)
			{
				yield break;
			}

			// A null format yields one set covering all domains.
			if (!(formatId != null))
			{
				yield return ToOrderedAddressSet(group.Domains, null);

				yield break;
			}

			foreach (var chunk in group.Domains.Partition(formatId.NumComponents))
			{
				yield return ToOrderedAddressSet(chunk, formatId);
			}
		}

		public static IEnumerable<IEnumerable<TValue>> Partition<TValue>(this IList<TValue> items, Int32 size)
			where TValue : class
		{
			var count = items.Count;
			// For 7 items with size 3, this gives chunks [0..2] and [3..5], then [6] from the
			// remainder. Each chunk reads the list lazily by index.
			var fullChunks = count / size;
			var remainder = count % size;

			for (var chunk = 0; chunk < fullChunks; chunk++)
			{
				yield return Enumerable.Select(Enumerable.Range(chunk * size, size), d => items[d]);
			}

			if (remainder != 0)
			{
				yield return Enumerable.Select(Enumerable.Range(fullChunks * size, remainder), d => items[d]);
			}
		}
	}

	internal abstract class TagsCollectionBase : ITagsCollection, IHasTags
	{
		private ObservableCollection<TagViewModel> tags;

		protected TagsCollectionBase()
		{
		}

		public ObservableCollection<TagViewModel> Tags
		{
			get
			{
				return this.tags;
			}
			set
			{
				this.tags = value;
			}
		}

		public bool AddTag(TagViewModel tag)
		{
			return false;
		}

		public bool RemoveTag(TagViewModel tag)
		{
			return false;
		}
	}
}

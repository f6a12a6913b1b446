/*
 * Turns a list of signal-grouped domain view models into logical devices, each holding ordered
 * address sets that map a position to a Domain. An empty list gives no devices. A single
 * enumerated-value group, under a format with components, is cut into chunks of NumComponents
 * domains, and each chunk becomes its own numbered device. Any other input becomes one device with
 * one address set per group. The nested builders carry the format and name into the LINQ calls,
 * and Selectors caches its delegates in static fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
	static class TeltanexTreeGroupAttribute
	{

		public static IEnumerable<LogicalDevice> CloseActivator(this IList<SignalGroupedDomainsViewModel> domainGroups, FormatId format, String name = "Logical")
		{
			if (domainGroups.Count == 0)
			{
				return Enumerable.Empty<LogicalDevice>();
			}
			else if (format.NumComponents > 0 && domainGroups.Count == 1 && domainGroups[0].Signal == Signals.EnumeratedValue)
			{
				// Example: name Logical, six domains and NumComponents 3 give the devices Logical
				// 1 and Logical 2, each with three domains.
				return CreateDevicePerAddressSet(domainGroups, name, format);
			}
			else
			{
				return new[] { CreateCombinedDevice(domainGroups, name, format) };
			}
		}

		static LogicalDevice CreateCombinedDevice(this IEnumerable<SignalGroupedDomainsViewModel> domainGroups, String name, FormatId format)
		{
			// Only enumerated-value groups keep the format; every other group gets
			// FormatId.NoFormatId.
			var builder = new AddressSetBuilder { format = format };
			return new LogicalDevice(name, domainGroups.Select(builder.Build).ToArray(), default(HostID));
		}

		static IEnumerable<LogicalDevice> CreateDevicePerAddressSet(this IEnumerable<SignalGroupedDomainsViewModel> domainGroups, String name, FormatId format)
		{
			var builder = new DeviceBuilder { format = format, name = name };
			// SelectMany joins the chunks of every group into one sequence, and the indexed Select
			// passes a zero-based position that CreateDevice turns into a one-based name suffix.
			return domainGroups.SelectMany(builder.GetAddressSets).Select(builder.CreateDevice);
		}

		static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domains, FormatId format)
		{
			// The indexed Select pairs each domain with its position, and that position is cast to
			// ushort as the key; a position above 65535 wraps onto an earlier key, and
			// ToDictionary then throws on the duplicate.
			return new OrderedAddressSet(domains.Select(Selectors.domainSelector ?? (Selectors.domainSelector = Selectors.Instance.GetDomain))
																																							 .Select(Selectors.indexSelector ?? (Selectors.indexSelector = Selectors.Instance.PairWithIndex))
																																							 .ToDictionary(Selectors.keySelector ?? (Selectors.keySelector = Selectors.Instance.GetIndex),
																																														Selectors.valueSelector ?? (Selectors.valueSelector = Selectors.Instance.GetPairedDomain)))
			{
				FormatId = format
			};
		}

		public static IEnumerable<OrderedAddressSet> PublishGroup(this SignalGroupedDomainsViewModel group, FormatId format)
		{
			if (format != null)
			{
				// Needs a nonzero NumComponents, since zero throws DivideByZeroException; a count
				// that does not divide evenly, such as 7 domains with 3 components, yields no
				// address sets.
				if (group.Domains.Count % format.NumComponents != 0)
				{
					yield break;
				}
				foreach (var members in group.Domains.AddSelection(format.NumComponents))
				{
					yield return members.ToAddressSet(format);
				}
			}
			else
			{
				// With no format, all of the group's domains form one address set whose FormatId
				// is null.
				yield return group.Domains.ToAddressSet(null);
			}
		}

		/// <summary>
		/// Cuts the list into consecutive chunks of size items, with a shorter final chunk for the
		/// rest: 7 items and size 3 give indices 0-2, 3-5 and 6. The work is deferred, so a size of
		/// 0 throws only on enumeration, and the chunks read the list only when they themselves are
		/// enumerated.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> AddSelection<T>(this IList<T> items, Int32 size)
			where T: class
		{
			var accessor = new ItemAccessor<T> { items = items };

			var count = accessor.items.Count;

			Int32 fullGroups = count / size;

			for (var groupIndex = 0; groupIndex < fullGroups; ++groupIndex)
			{
				yield return Enumerable.Range(groupIndex * size, size)
																						 .Select(accessor.cachedGetItem ?? (accessor.cachedGetItem = accessor.GetItem));
			}

			// if some elements remain, add them all as 1 new node
			Int32 remainder = count % size;
			if (remainder > 0)
			{
				yield return Enumerable.Range(fullGroups * size, remainder).Select(accessor.GetRemainingItem);
			}

		}


		sealed class AddressSetBuilder
		{
			public FormatId format;

			internal OrderedAddressSet Build(SignalGroupedDomainsViewModel group)
			{
				FormatId groupFormat = group.Signal == Signals.EnumeratedValue ? this.format : FormatId.NoFormatId;
				return TeltanexTreeGroupAttribute.ToAddressSet(group.Domains, groupFormat);
			}
		}

		sealed class DeviceBuilder
		{
			public FormatId format;

			public string name;

			internal IEnumerable<OrderedAddressSet> GetAddressSets(SignalGroupedDomainsViewModel group)
			{
				return PublishGroup(group, this.format);
			}

			internal LogicalDevice CreateDevice(OrderedAddressSet addressSet, Int32 position)
			{
				return new LogicalDevice($"{this.name} {position + 1}", new OrderedAddressSet[] { addressSet }, default(HostID));
			}
		}

		/// <summary>
		/// Each method group becomes a delegate only once and is then reused through the static
		/// fields by every later ToAddressSet call.
		/// </summary>
		sealed class Selectors
		{
			public static Func<DomainViewModel, Domain> domainSelector;

			public static Func<Domain, int, VectorResolverGroupAttribute<int, Domain>> indexSelector;

			public static Func<VectorResolverGroupAttribute<int, Domain>, ushort> keySelector;

			public static Func<VectorResolverGroupAttribute<int, Domain>, Domain> valueSelector;

			public static readonly Selectors Instance = new Selectors();

			internal Domain GetDomain(DomainViewModel viewModel)
			{
				return viewModel.Domain;
			}

			internal VectorResolverGroupAttribute<int, Domain> PairWithIndex(Domain domain, int index)
			{
				return new VectorResolverGroupAttribute<int, Domain>(index, domain);
			}

			internal ushort GetIndex(VectorResolverGroupAttribute<int, Domain> pair)
			{
				return (ushort)pair.index;
			}

			internal Domain GetPairedDomain(VectorResolverGroupAttribute<int, Domain> pair)
			{
				return pair.domain;
			}
		}

		sealed class ItemAccessor<T>
			where T : class
		{
			public IList<T> items;

			/// <summary>
			/// Set on the first full chunk and reused by the later chunks of the same AddSelection
			/// call.
			/// </summary>
			public Func<int, T> cachedGetItem;

			internal T GetItem(int index)
			{
				return this.items[index];
			}

			internal T GetRemainingItem(int index)
			{
				return this.items[index];
			}
		}

	}
}

/*
 * Turns signal-grouped domain view models into logical devices, each holding one or more ordered
 * address sets keyed by domain position. ToLogicalDevices picks the layout from the group count,
 * the group's signal and the format: one device per format-sized chunk, one device per domain, or
 * one combined device. SplitIntoChunks supplies the slices used by the per-domain and per-format
 * layouts.
 */
using PRIRORA.SolraLor;

using PRIRORA.SolraLor.Logicals;

using PRIRORA.NetworkTypes;

using System.Collections.Generic;


using System.Linq;

using PRIRORA.SolraLor.ViewModels.Domains;

using PRIRORA.SolraLor.Domains;



namespace SolraLor.ViewModels
{
    internal static class LogicalDeviceExtensions
    {
        public static IEnumerable<LogicalDevice> ToLogicalDevices(this IList<SignalGroupedDomainsViewModel> groups, FormatId format, string name = "Logical")
        {
            if  (groups.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }

            // A single Read group with a multi-component format is split into one device per chunk
            // of NumComponents domains, for example 6 domains with 3 components give two devices.
            if  (format.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == Signals.Read)
            {
                return ToFormattedLogicalDevices(groups, name, format);
            }

            // A single Trigger group gives each domain its own device.
            if  (groups.Count == 1 && groups[0].Signal == Signals.Trigger)
            {
                return ToSingleDomainLogicalDevices(groups, name);
            }

            // Every other case, including several groups, yields exactly one device with one
            // address set per group.
            return new[]
            {
                ToCombinedLogicalDevice(groups, name, format)
            };
        }

        private static LogicalDevice ToCombinedLogicalDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId format)
        {
            return new LogicalDevice(name, groups.Select(i =>
            {
                // Only Read groups carry the requested format; every other signal's set gets
                // NoFormatId.
                var groupFormat = i.Signal == Signals.Read ? format : FormatId.NoFormatId;
                return i.Domains.ToOrderedAddressSet(groupFormat);
            })
                .ToArray());
        }

        private static IEnumerable<LogicalDevice> ToSingleDomainLogicalDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name)
        {
            return groups
                .SelectMany(i => i.ToSingleDomainSets())
                .Select((each, ord) => new LogicalDevice($"{name} {ord + 1}", new[] { each }));
        }


        private static IEnumerable<LogicalDevice> ToFormattedLogicalDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId format)
        {
            return groups
                .SelectMany(i => i.ToFormattedSets(format))
                .Select((each, ord) => new LogicalDevice($"{name} {ord + 1}", new[] { each }));
        }


        private static OrderedAddressSet ToOrderedAddressSet(this IEnumerable<DomainViewModel> domains, FormatId format)
        {
            // Keys are each domain's zero-based position in the sequence, cast to ushort, so the
            // set keeps the domains' input order.
            return new OrderedAddressSet(domains.Select(each => each.Domain).Select((i, idx) =>
                new MemoryServiceActivityQueue<int, Domain>(idx, i)).ToDictionary(i => (ushort) i.index, i => i.domain))
            {
                FormatId = format
            };
        }


        public static IEnumerable<OrderedAddressSet> ToSingleDomainSets(this SignalGroupedDomainsViewModel group)
        {
            var domains = group.Domains;

            foreach (var item in domains.SplitIntoChunks(1))
            {
                yield return item.ToOrderedAddressSet(FormatId.NoFormatId);
            }
        }


        public static IEnumerable<OrderedAddressSet> ToFormattedSets(this SignalGroupedDomainsViewModel group, FormatId format)
        {
            var domains = group.Domains;

            if  (format == null)
            {
                yield return domains.ToOrderedAddressSet(null);
                yield break;
            }

            // A domain count that is not a multiple of NumComponents yields no sets at all rather
            // than a partial one.
            if  (group.Domains.Count % format.NumComponents != 0)
            {
                yield break;
            }

            foreach (var item in domains.SplitIntoChunks(format.NumComponents))
            {
                yield return item.ToOrderedAddressSet(format);
            }
        }


        /// <summary>
        /// Size must be greater than zero. For 7 items and size 3 this yields indices 0-2 and 3-5,
        /// then a final short chunk holding index 6.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitIntoChunks<T>(this IList<T> items, int size)
            where T : class
        {
            var count = items.Count;
            var fullChunks = count / size;

            var chunk = 0;

            while  (chunk < fullChunks)
            {
                // Each chunk reads the list lazily by index, so it sees the list's contents at the
                // time the chunk is enumerated.
                yield return Enumerable.Range(chunk * size, size).Select(index => items[index]);
                chunk++;
            }

            var remainder = count % size;

            if  (remainder == 0)
            {
                yield break;
            }

            yield return Enumerable.Range(fullChunks * size, remainder).Select(index => items[index]);
        }

    }
}

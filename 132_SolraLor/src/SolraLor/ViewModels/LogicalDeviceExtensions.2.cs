/*
 * Turns lists of signal-grouped domain view models into logical devices, each holding one or more
 * ordered address sets of domains. ToLogicalDevices picks a layout from the group count and
 * signal. A single acquisition group becomes one device per format-sized chunk. A single system
 * group becomes one device per domain. Any other non-empty input becomes one device with an
 * address set per group. All chunking goes through SplitIntoChunks, and each chunk becomes an
 * address set keyed by its position.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;
namespace SolraLor.ViewModels
{
    internal static class LogicalDeviceExtensions
    {
        /// <summary>
        /// The acquisition case is checked before the system case and only applies when the format
        /// has components. Empty input yields no devices.
        /// </summary>
        public static IEnumerable<LogicalDevice> ToLogicalDevices(this IList<SignalGroupedDomainsViewModel> groups, FormatId formatId, string name = "Logical")
        {
            if (groups.Count == 0)
            { return Enumerable.Empty<LogicalDevice>(); }
            else if (formatId.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == Signals.AcquisitionGroup)
            { return groups.ToAcquisitionLogicalDevices(name, formatId); }
            else if (groups.Count == 1 && groups[0].Signal == Signals.SystemGroup)
            { return groups.ToSystemLogicalDevices(name); }

            // For example, two groups of any signals give one device named after name, with two
            // address sets.
            return new[] { groups.ToSingleLogicalDevice(name, formatId) };
        }

        private static LogicalDevice ToSingleLogicalDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId formatId)
        {
            var deviceName = name;
            // Only acquisition groups keep the given format. Every other group is tagged with
            // NoFormatId.
            var addressSets = groups.Select(lcl => lcl.Domains.ToAddressSet(lcl.Signal == Signals.AcquisitionGroup ? formatId : FormatId.NoFormatId))
                              .ToArray();

            return new LogicalDevice(deviceName, addressSets, default(HostID));
        }

        /// <summary>
        /// Each domain becomes its own device, numbered from 1 across all groups, e.g. "Logical 1",
        /// "Logical 2".
        /// </summary>
        private static IEnumerable<LogicalDevice> ToSystemLogicalDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name) => groups.SelectMany(lcl => lcl.ToSingleDomainAddressSets())
                                                                                              .Select((lcl, i) => new LogicalDevice(name + " " + (i + 1).ToString(), new[] { lcl }, default(HostID)));

        private static IEnumerable<LogicalDevice> ToAcquisitionLogicalDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId formatId) 
        {

            // A group whose domain count is not a multiple of the component count adds no devices,
            // so this can be empty.
            return groups.SelectMany(lcl => lcl.ToAddressSets(formatId))
                            .Select((lcl, i) => new LogicalDevice(name + " " + (i + 1).ToString(), new[] { lcl }, default(HostID)));
        }

        /// <summary>
        /// Keys are the domains' positions, 0, 1, 2…, in enumeration order.
        /// </summary>
        private static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domains, FormatId formatId) =>
            new OrderedAddressSet(
                domains.Select(lcl => lcl.Domain)
                         .Select((lcl, i) => new { index = i, domain = lcl })
                         .ToDictionary(lcl => (ushort)lcl.index, lcl => lcl.domain))
            { FormatId = formatId};

        public static IEnumerable<OrderedAddressSet> ToSingleDomainAddressSets(this SignalGroupedDomainsViewModel group)
        {
            // A chunk size of 1 gives one single-domain address set per domain.
            foreach (IEnumerable<DomainViewModel> chunk in group.Domains.SplitIntoChunks(1))
            {
                yield return chunk.ToAddressSet(FormatId.NoFormatId);
            }
        }

        public static IEnumerable<OrderedAddressSet> ToAddressSets(this SignalGroupedDomainsViewModel group, FormatId formatId)
        {
            var domains = group.Domains;
            // Without a format, the whole group becomes one address set with a null format.
            if (formatId is null)
            { yield return domains.ToAddressSet(null); yield break; }
            else if (domains.Count % formatId.NumComponents != 0)
            { yield break; }

            foreach (IEnumerable<DomainViewModel> chunk in domains.SplitIntoChunks(formatId.NumComponents))
            {
                yield return chunk.ToAddressSet(formatId);
            }
        }

        /// <summary>
        /// chunkSize must be positive, since zero throws on the division. Chunks are lazy and read
        /// items by index when enumerated, e.g. 7 items of size 3 give indices 0–2, 3–5, then 6.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitIntoChunks<T>(this IList<T> items, int chunkSize) where T : class
        {
            int count = items.Count;
            int chunkCount = count / chunkSize;

            for (int chunkIndex = 0; chunkIndex < chunkCount; ++chunkIndex)
            {
                yield return Enumerable.Range(chunkIndex * chunkSize, chunkSize).Select(index => items[index]);
            }

            int remainder = count % chunkSize;
            if (remainder == 0)
            { yield break; }

            yield return Enumerable.Range(chunkCount * chunkSize, remainder).Select(index => items[index]);
        }
    }
}

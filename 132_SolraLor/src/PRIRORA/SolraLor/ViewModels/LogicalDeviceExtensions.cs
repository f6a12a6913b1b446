/*
 * Converts signal-grouped domain view models into logical devices whose address sets key each
 * domain by its position. A single audio group with a multi-component format is split into one
 * device per component-sized batch. Any other input becomes one device with one address set per
 * group.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;

namespace PRIRORA.SolraLor.ViewModels
{
    internal static class LogicalDeviceExtensions
    {
        public static IEnumerable<LogicalDevice> ToLogicalDevices(this IList<SignalGroupedDomainsViewModel> groups , FormatId formatId , string name = "Logical"  )
        {
            if(groups.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }

            // Splitting needs exactly one audio group: for example, 6 audio domains with
            // NumComponents 2 become devices "Logical 1" to "Logical 3", each holding two domains.
            if(formatId.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == Signals.Audio)
            {
                return ToSplitLogicalDevices(groups , name, formatId);
            }

            return new [] { ToSingleLogicalDevice(groups , name , formatId)};
        }

        private static LogicalDevice ToSingleLogicalDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups , string name , FormatId formatId )
        {
            // Only audio groups carry the format; other signals get FormatId.NoFormatId, and the
            // host is always the default HostID.
            return new LogicalDevice(name, groups.Select(group => group.Domains.ToOrderedAddressSet(group.Signal == Signals.Audio ? formatId : FormatId.NoFormatId)).ToArray(), default(HostID));
        }

        private static IEnumerable<LogicalDevice> ToSplitLogicalDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups , string name , FormatId formatId )
        {
            // Numbering is one-based across all sets; if no sets are produced, no devices are
            // returned.
            return groups.SelectMany(group => group.ToOrderedAddressSets(formatId)).Select((set, index) => new LogicalDevice($"{name} {index + 1}", new []{set}, default(HostID)));
        }

        private static OrderedAddressSet ToOrderedAddressSet(this IEnumerable<DomainViewModel> domains , FormatId formatId )
        {
            // Keys are zero-based positions within this sequence, so each batch is renumbered from
            // 0.
            return new OrderedAddressSet(domains.Select(domainViewModel => domainViewModel.Domain).Select((domain, index) => new { index, domain }).ToDictionary(entry => (ushort)entry.index, entry => entry.domain))
            {
                FormatId = formatId,
            };
        }

        public static IEnumerable<OrderedAddressSet> ToOrderedAddressSets(this SignalGroupedDomainsViewModel group , FormatId formatId)
        {
            var domains = group.Domains;
            if(formatId is null)
            {
                yield return domains.ToOrderedAddressSet(null);
                yield break;
            }

            // A domain count that is not divisible by the component count yields no sets at all,
            // so the partial final batch from Batch never arises here.
            if(domains.Count % formatId.NumComponents != 0)
            {
                yield break;
            }

            foreach(var batch in group.Domains.Batch(formatId.NumComponents))
            {
                yield return batch.ToOrderedAddressSet(formatId);
            }
        }

        /// <summary>
        /// Returns lazy views that read items by index when enumerated; for example, 7 items in
        /// batches of 3 give indices 0-2, 3-5, then 6.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IList<T> items , int size) where T : class
        {
            var count = items.Count;
            var fullBatches = count / size;
            for(var batch = 0; batch < fullBatches; ++batch)
            {
                yield return Enumerable.Range(batch * size, size).Select(index => items[index]);
            }

            var remainder = count % size;
            if(remainder != 0)
            {
                yield return Enumerable.Range(fullBatches * size, remainder).Select(index => items[index]);
            }
        }
    }
}

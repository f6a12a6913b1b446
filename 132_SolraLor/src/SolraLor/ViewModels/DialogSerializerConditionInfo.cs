/*
 * Turns groups of domain view models into logical devices. ProcessPlugin either builds one device
 * with an address set per group, or splits a lone Sequence group into one device per set that
 * FormatLine cuts from it. FormatLine chunks a group's domains with CheckMenu, and ToAddressSet
 * keys each chunk's domains by position from zero.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
    static class DialogSerializerConditionInfo
    {
        public static IEnumerable<LogicalDevice> ProcessPlugin(this IList<SignalGroupedDomainsViewModel> groups,
            FormatId format, string name = "Logical")
        {
            if (groups.Count == 0)
                return Enumerable.Empty<LogicalDevice>();

            // Splitting needs NumComponents above zero, which also keeps FormatLine and CheckMenu
            // from dividing by zero.
            if (format.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == Signals.Sequence)
                return CreateSplitDevices(groups, name, format);

            return new[] { CreateCombinedDevice(groups, name, format) };
        }

        static LogicalDevice CreateCombinedDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId format) =>
            new LogicalDevice(name, groups.Select(i =>
            {
                var groupFormat = i.Signal == Signals.Sequence ? format : FormatId.NoFormatId;
                return ToAddressSet(i.Domains, groupFormat);
            }).ToArray());

        /// <summary>
        /// The index j runs across all chunks of all groups, so devices are named in order, e.g.
        /// "Logical 1", "Logical 2".
        /// </summary>
        private static IEnumerable<LogicalDevice> CreateSplitDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups,
            string name, FormatId format) =>
            groups.SelectMany(i => i.FormatLine(format)).Select(
                (i, j) => new LogicalDevice(name + " " + (j + 1), new[] { i }));

        /// <summary>
        /// Keys are each domain's position in the sequence, 0 to n-1, cast to ushort.
        /// </summary>
        static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domains, FormatId format) =>
            new OrderedAddressSet(domains.Select(i => i.Domain).Select((domain, index) =>
                new { index, domain }).ToDictionary(i => (ushort)i.index, i => i.domain)
                ){ FormatId = format };

        public static IEnumerable<OrderedAddressSet> FormatLine(this SignalGroupedDomainsViewModel group, FormatId format)
        {
            if (!(format is null))
            {
                // A count that is not a multiple of the component count yields no sets at all;
                // e.g. 6 domains with 3 components give two sets, but 7 give none.
                if (group.Domains.Count % format.NumComponents != 0)
                    yield break;

                foreach (var i in group.Domains.CheckMenu(format.NumComponents))
                    yield return ToAddressSet(i, format);
            }
            else yield return ToAddressSet(group.Domains, null);
        }

        /// <summary>
        /// Chunks are consecutive and lazy, reading items only when enumerated; 7 items with size 3
        /// give indices 0-2, 3-5 and 6. Size must be nonzero.
        /// </summary>
        public static IEnumerable<IEnumerable<T0>> CheckMenu<T0>(this IList<T0> items, int size) where T0 : class
        {
            var count = items.Count;
            var fullParts = count / size;
            for (var part = 0; part < fullParts; ++part)
                yield return Enumerable.Range(part * size, size).Select(j => items[j]);

            var rest = count % size;
            if (rest != 0)
                yield return Enumerable.Range(fullParts * size, rest).Select(j => items[j]);
        }
    }
}

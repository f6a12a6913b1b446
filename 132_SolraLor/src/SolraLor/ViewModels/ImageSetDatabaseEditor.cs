/*
 * Turns signal-grouped domain view models into logical devices whose address sets map a position
 * number to a domain. RegisterTreeNode picks the path. With no groups it returns nothing. A single
 * Activation group with a positive component count goes to EnableQueue, which makes one device per
 * chunk of NumComponents domains. Any other input goes to ExtractControl, which makes one device
 * holding one address set per group. JoinCondition cuts a list into those chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
    static class ImageSetDatabaseEditor
    {
        /// <summary>
        /// Example: one Activation group of 6 domains with a 3-component format yields "Logical 1"
        /// and "Logical 2", each holding 3 domains.
        /// </summary>
        public static IEnumerable<LogicalDevice> RegisterTreeNode(this IList<SignalGroupedDomainsViewModel> groups, FormatId format, String name= "Logical") 
        {
            if (groups.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }

            if (format.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == PRIRORA.SolraLor.Signals.Activation)
            {
                return EnableQueue(groups, name, format);
            }

            return new LogicalDevice[] { ExtractControl(groups, name, format) };
        }

        static LogicalDevice ExtractControl(this IEnumerable<SignalGroupedDomainsViewModel> groups, String name, FormatId format)
        {
            return new LogicalDevice(
                name,
                groups.Select(group => InsertXmlFile(group.Domains, group.Signal == PRIRORA.SolraLor.Signals.Activation ? format : FormatId.NoFormatId)).ToArray(),
                default
            );
        }

        static IEnumerable<LogicalDevice> EnableQueue(this IEnumerable<SignalGroupedDomainsViewModel> groups, String name, FormatId format)
        {
            IEnumerable<OrderedAddressSet> addressSets()
            {
                // Evaluated lazily, so the groups are read only when the returned devices are
                // enumerated.
                return groups.SelectMany(group => BatchBuildMemory(group, format));
            }

            LogicalDevice createDevice(OrderedAddressSet addressSet, Int32 index)
            {
                // index counts address sets across all groups from zero, so device names start at
                // 1.
                return new LogicalDevice($"{name} {index + 1}", new[] { addressSet }, default);
            }

            return addressSets().Select(createDevice);
        }

        static OrderedAddressSet InsertXmlFile(this IEnumerable<DomainViewModel> domains, FormatId format)
        {
            // The ushort cast wraps positions past 65535, and ToDictionary then throws on the
            // repeated key.
            ushort key(EmulatorInvokerDatabaseEditor<Int32, Domain> pair) => (ushort)pair.index;

            Domain value(EmulatorInvokerDatabaseEditor<Int32, Domain> pair) => pair.domain;

            // Positions count from 0 within this sequence, so every chunk restarts at 0 instead of
            // keeping its place in the group.
            var indexed= domains.Select(x => x.Domain).Select((domain, index) => new EmulatorInvokerDatabaseEditor<int, Domain>(index, domain));
            return new OrderedAddressSet(indexed.ToDictionary(key, value)) { FormatId= format };
        }

        public static IEnumerable<OrderedAddressSet> BatchBuildMemory(this SignalGroupedDomainsViewModel group, FormatId format)
        {
            if (format is null)
            {
                yield return InsertXmlFile(group.Domains, null);
            }
            else if (group.Domains.Count % format.NumComponents != 0)
            {
                yield break;
            }
            else
            {
                foreach (IEnumerable<DomainViewModel> chunk in group.Domains.JoinCondition(format.NumComponents))
                {
                    OrderedAddressSet orderedAddressSet = chunk.InsertXmlFile(format);
                    yield return orderedAddressSet;
                }
            }
        }

        /// <summary>
        /// Splits items into consecutive slices of size with a shorter last slice, e.g. 7 items at
        /// size 3 give positions 0–2, 3–5 and 6.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> JoinCondition<T>(this IList<T> items, Int32 size) where T : class
        {
            Int32 count= items.Count;
            Int32 fullChunks= count / size;
            for (Int32 j = 0; j < fullChunks; j++)
            {
                IEnumerable<T> chunk()
                {
                    // The start index is computed when each slice is yielded, so the shared loop
                    // variable does not shift earlier slices.
                    return Enumerable.Range(j * size, size).Select(itemAt);
                }
                yield return chunk();
            }

            Int32 remainder= count % size;
            if (remainder != 0)
            {
                IEnumerable<T> rest()
                {
                    return Enumerable.Range(fullChunks * size, remainder).Select(itemAt);
                }
                yield return rest();
            }

            // Items are read by index only while a slice is enumerated, so a slice shows the
            // list's contents at that time.
            T itemAt(Int32 index) => items[index];
        }
    }
}

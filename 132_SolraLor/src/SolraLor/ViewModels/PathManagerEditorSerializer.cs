/*
 * Turns grouped domain view models into logical devices. ChangeProcess chooses between one
 * combined device and one device per channel. LoadMenu and GenerateAssembly split a group's
 * domains into fixed-size chunks, and ToAddressSet builds an address set keyed by position from
 * each domain sequence. An empty group list yields no devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
    internal static class PathManagerEditorSerializer
    {
        public static IEnumerable<LogicalDevice> ChangeProcess(this IList<SignalGroupedDomainsViewModel> groups, FormatId format, string name = "Logical")
        {
            if (groups.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }

            // Only a lone inverting group with a format that has components is split into
            // channels; several groups, or a non-inverting one, become one combined device.
            if (format.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == Signals.Inverting)
            {
                return groups.ToChannelDevices(name, format);
            }

            return new LogicalDevice[] { groups.ToLogicalDevice(name, format) };
        }

        private static LogicalDevice ToLogicalDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId format)
        {
            // Builds one address set per group; only inverting groups carry the format, and the
            // others get NoFormatId.
            return new LogicalDevice(name, groups.Select(g => g.Domains.ToAddressSet(g.Signal == Signals.Inverting ? format : FormatId.NoFormatId)).ToArray());
        }

        private static IEnumerable<LogicalDevice> ToChannelDevices(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId format)
        {
            // The channel index counts from zero across all flattened sets, so names start at 1;
            // for example, six domains with three components give "Logical 1" and "Logical 2".
            return groups.SelectMany(g => g.LoadMenu(format)).Select((addr, channel) => new LogicalDevice(name + " " + (channel + 1), new OrderedAddressSet[] { addr }));
        }

        private static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domains, FormatId format)
        {
            // Keys are each domain's zero-based position, cast to ushort.
            return new OrderedAddressSet(domains.Select(d => d.Domain).Select((d, i) => new { index = i, domain = d }).ToDictionary(entry => (ushort)entry.index, entry => entry.domain)) { FormatId = format };
        }

        public static IEnumerable<OrderedAddressSet> LoadMenu(this SignalGroupedDomainsViewModel group, FormatId format)
        {
            // A null format yields one unformatted set of all domains; a domain count that is not
            // a multiple of NumComponents yields nothing.
            if (ReferenceEquals(format, null))
            {
                yield return group.Domains.ToAddressSet(null);
            }
            else if (group.Domains.Count % format.NumComponents == 0)
            {
                foreach (IEnumerable<DomainViewModel> addr in group.Domains.GenerateAssembly(format.NumComponents))
                {
                    yield return addr.ToAddressSet(format);
                }
            }
        }

        public static IEnumerable<IEnumerable<T>> GenerateAssembly<T>(this IList<T> items, int size)
            where T : class
        {
            int count = items.Count;
            // For example, seven items with size 3 give [0,1,2], [3,4,5], then the remainder [6];
            // each chunk reads items by index only when enumerated.
            int wholeGroups = count / size;
            for (int step = 0; step < wholeGroups; step++)
            {
                yield return Enumerable.Range(step * size, size).Select(index => items[index]);
            }

            int remainder = count % size;
            if (remainder != 0)
            {
                yield return Enumerable.Range(wholeGroups * size, remainder).Select(index => items[index]);
            }
        }
    }
}

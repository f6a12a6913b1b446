/*
 * Turns signal-grouped domain view models into logical devices, each built from ordered address
 * sets. TogglePlugin picks a layout from the group count, a single group's signal and the format's
 * component count. Every builder converts domains through ToAddressSet, and the split layouts
 * first cut the domain list into fixed-size chunks with ChangeCommand.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolraLor.ViewModels
{
    static class DatabaseInfoSymbolSite
    {
        /// <summary>
        /// A single Automatic group whose format has components gets one device per chunk of that
        /// size. A single User1 group gets one device per domain. Any other input gets one combined
        /// device. The NumComponents check also keeps ConnectNode from dividing by zero.
        /// </summary>
        public static IEnumerable<LogicalDevice> TogglePlugin(this IList<SignalGroupedDomainsViewModel> groups, FormatId formatId, string name = "Logical")
        {
            if (groups.Count == 0)
                return Enumerable.Empty<LogicalDevice>();

            if (formatId.NumComponents > 0 && groups.Count == 1 && groups[0].Signal == Signals.Automatic)
                return CreateDevicePerFormatGroup(groups, name, formatId);
            else if (groups.Count == 1 && groups[0].Signal == Signals.User1)
                return CreateDevicePerDomain(groups, name);
            else
                return new LogicalDevice[1] { CreateCombinedDevice(groups, name, formatId) };
        }

        private static LogicalDevice CreateCombinedDevice(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId formatId) => new LogicalDevice(name, groups.Select(i =>
        {
            // Only Automatic groups carry the requested format; every other group's set gets
            // NoFormatId.
            var setFormatId = i.Signal == Signals.Automatic ? formatId : FormatId.NoFormatId;
            return i.Domains.ToAddressSet(setFormatId);
        }).ToArray());

        private static IEnumerable<LogicalDevice> CreateDevicePerDomain(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name) =>
            groups.SelectMany(DisposeFunction).Select((device, index) => new LogicalDevice(name + " " + (index + 1), new[] { device }));

        private static IEnumerable<LogicalDevice> CreateDevicePerFormatGroup(this IEnumerable<SignalGroupedDomainsViewModel> groups, string name, FormatId formatId) =>
            groups.SelectMany(sig => sig.ConnectNode(formatId)).Select((device, index) => new LogicalDevice(name + " " + (index + 1), new[] { device }));

        private static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domainViewModels, FormatId formatId) =>
            new OrderedAddressSet(domainViewModels.Select(domainViewModel => domainViewModel.Domain).Select((domain, index) => new NodeSiteSymbolSite<int, Domain>(index, domain)).ToDictionary(pair => (ushort)pair.index, pair => pair.domain))
            {
                FormatId = formatId
            };

        public static IEnumerable<OrderedAddressSet> DisposeFunction(this SignalGroupedDomainsViewModel group)
        {
            foreach (var domainViewModels in group.Domains.ChangeCommand(1))
                yield return domainViewModels.ToAddressSet(FormatId.NoFormatId);
        }

        public static IEnumerable<OrderedAddressSet> ConnectNode(this SignalGroupedDomainsViewModel group, FormatId formatId)
        {
            var domains = group.Domains;
            // The object cast compares references, bypassing any == overload on FormatId.
            if (!((object)formatId == null))
            {
                // A count that is not a multiple of the component count yields no sets: 6 domains
                // with 3 components give two sets, but 7 give none.
                if (domains.Count % formatId.NumComponents != 0)
                    yield break;

                foreach (var domainViewModels in domains.ChangeCommand(formatId.NumComponents))
                    yield return domainViewModels.ToAddressSet(formatId);
            }
            else
                yield return domains.ToAddressSet(default);
        }

        /// <summary>
        /// Splits the list into consecutive chunks, with a shorter final chunk: 7 items with size 3
        /// give indices 0–2, 3–5 and 6. Size must be positive.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> ChangeCommand<T>(this IList<T> list, int size) where T : class
        {
            var count = list.Count;
            var fullChunks = count / size;
            for (var chunk = 0; chunk < fullChunks; chunk++)
                yield return Enumerable.Range(chunk * size, size).Select(index => list[index]);

            var remainder = count % size;
            // An exact multiple gets no empty trailing chunk.
            if (remainder == 0) yield break;

            yield return Enumerable.Range(fullChunks * size, remainder).Select(index => list[index]);
        }
    }
}

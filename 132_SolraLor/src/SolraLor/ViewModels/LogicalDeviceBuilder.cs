/*
 * Turns grouped domain view models into LogicalDevice objects, each holding OrderedAddressSets
 * keyed by domain position. BuildLogicalDevices chooses the layout. A single Uniform group under a
 * format with components becomes one device per component-sized slice, produced by ToAddressSets
 * and SplitIntoGroups. Every other input becomes one device with one set per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;
using System.Collections.ObjectModel;

namespace SolraLor.ViewModels
{
    static class LogicalDeviceBuilder
    {
        public static IEnumerable<LogicalDevice> BuildLogicalDevices(this IList<SignalGroupedDomainsViewModel> templates, FormatId fmtId
                                                               , string logDeviceName = "Logical")
        {
            if (templates.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }

            // Slicing applies only to exactly one Uniform group with a component-bearing format.
            // Several groups, or any non-Uniform group, all go into one device.
            if (fmtId.NumComponents > 0 && templates.Count == 1
                && templates[0].Signal == Signals.Uniform)
            {
                return BuildDevicePerSet(templates, logDeviceName, fmtId);
            }
            else
            {
                return new[] { BuildSingleDevice(templates, logDeviceName, fmtId) };
            }
        }

        static LogicalDevice BuildSingleDevice(this IEnumerable<SignalGroupedDomainsViewModel> templates
                                        , string logDeviceName, FormatId fmtId)
        {
            return new LogicalDevice(logDeviceName
                                                        , templates.Select(t =>
                                                        {
                                                            // Only Uniform groups carry the caller's format;
                                                            // every other group's set is marked with NoFormatId.
                                                            var fmt = t.Signal == Signals.Uniform ? fmtId
                                                                                                      : FormatId.NoFormatId;

                                                            return ToAddressSet(t.Domains, fmt);
                                                        }).ToArray());
        }

        static IEnumerable<LogicalDevice> BuildDevicePerSet(this IEnumerable<SignalGroupedDomainsViewModel> templates
                                                        , string logDeviceName, FormatId fmtId)
        {
            // Devices are named from 1 in slice order, such as "Logical 1" and "Logical 2". If
            // ToAddressSets yields no set, no device is returned.
            return templates.SelectMany(t => ToAddressSets(t, fmtId))
                         .Select((oset, idx) => new LogicalDevice(string.Concat(logDeviceName, " ", idx + 1)
                                                            , new[] { oset }
                    ));
        }

        static OrderedAddressSet ToAddressSet(this IEnumerable<DomainViewModel> domains, FormatId fmtId)
        {
            // Keys are the zero-based positions cast to ushort, so three domains become keys 0, 1
            // and 2 in their list order.
            return new OrderedAddressSet(domains.Select(o => o.Domain)
                                        .Select((d, i) => new { index = i, domain = d })
                                        .ToDictionary(o => (ushort)o.index,
                                                   o => o.domain)){ FormatId = fmtId };
        }

        public static IEnumerable<OrderedAddressSet> ToAddressSets(this SignalGroupedDomainsViewModel templates, FormatId fmtId)
        {
            ReadOnlyObservableCollection<DomainViewModel> all = templates.Domains;

            // A null format puts all domains into one set that has no format.
            if (fmtId == null)
            {
                yield return all.ToAddressSet(null);
            }
            else if (all.Count % fmtId.NumComponents == 0)
            {
                foreach (IEnumerable<DomainViewModel> doms in templates.Domains.SplitIntoGroups(fmtId.NumComponents))
                {
                    yield return doms.ToAddressSet(fmtId);
                }
            }
        }

        /// <summary>
        /// Cuts the list into consecutive groups of numIosPerChannel, plus a shorter final group
        /// for any remainder. For example, 7 items in groups of 3 give indices 0–2, 3–5 and 6. Each
        /// group reads the list lazily, so it reflects the list at the time it is enumerated.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitIntoGroups<T>(this IList<T> domains, int numIosPerChannel)
            where T : class
        {
            int count = domains.Count;
            int fullGroups = count / numIosPerChannel;

            for (int group = 0; group < fullGroups; ++group)
            {
                yield return Enumerable.Range(group * numIosPerChannel, numIosPerChannel)
                                                .Select(i => domains[i]);
            }

            int lastDomainLen = count % numIosPerChannel;
            if (lastDomainLen != 0)
            {
                yield return Enumerable.Range(fullGroups * numIosPerChannel, lastDomainLen)
                                                .Select(i => domains[i]);
            }
        }
    }
}

/*
 * Turns a list of signal-grouped domain view models into logical devices, each holding one or more
 * ordered address sets. OrderResource picks the layout. Several groups become one device with one
 * set per group. A single T group with a multi-component format is cut into sets of NumComponents
 * domains, one device per set. A single L group is cut into one-domain sets, one device per set.
 * SortVector builds each set by keying domains by position, and DisposeStream slices a list into
 * fixed-size chunks plus a shorter remainder chunk.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
    internal static class BuilderTableDriveConverter
    {
        public static IEnumerable<LogicalDevice> OrderResource(this IList<SignalGroupedDomainsViewModel> collection, FormatId networkType, string tabName = "Logical")
        {
            // Empty input yields no devices at all, not one empty device.
            if(collection.Count == 0) return Enumerable.Empty<LogicalDevice>();

            if(networkType.NumComponents > 0 && collection.Count == 1 &&
               collection[0].Signal == Signals.T) return collection.CleanAspect(tabName, networkType);

            if(collection.Count == 1 && collection[0].Signal == Signals.L) return collection.CheckComponent(tabName);

            // The fallback also covers a single group of any other signal, and a single T group
            // whose format has zero components.
            return new[]{ collection.AddCommand(tabName, networkType) };
        }

        private static LogicalDevice AddCommand(this IEnumerable<SignalGroupedDomainsViewModel> collection, 
                                                string tabName,
                                                FormatId networkType)
        {
            return new
            (
              tabName,
              collection.Select(i => 
              {
                  // Only T-signal groups carry the caller's network format; every other group is
                  // tagged NoFormatId.
                  FormatId nwType = i.Signal == Signals.T ? networkType : FormatId.NoFormatId;
                  return i.Domains.SortVector(nwType);
              }).ToArray()
            );
        }

        private static IEnumerable<LogicalDevice> CheckComponent(this IEnumerable<SignalGroupedDomainsViewModel> collection,
                                                                 string tabName)
        {
            // Device names are numbered from 1 across the flattened sets of all groups, giving
            // "Logical 1", "Logical 2" and so on.
            return collection.SelectMany(i => i.DisposeGroup())
                             .Select((i, n) => new LogicalDevice($"{tabName} {n + 1}", new[] { i }));
        }

        private static IEnumerable<LogicalDevice> CleanAspect(this IEnumerable<SignalGroupedDomainsViewModel> collection,
                                                               string tabName,
                                                               FormatId nwType)
        {
            return collection.SelectMany(i => i.QuoteActivity(nwType))
                             .Select((i, n) => new LogicalDevice($"{tabName} {n + 1}", new[] { i }));
        }

        private static OrderedAddressSet SortVector(this IEnumerable<DomainViewModel> collection, 
                                                    FormatId networkType)
        {
            return new OrderedAddressSet
            (
              collection.Select(i => i.Domain)
                        .Select((d, i) => new { index = i, domain = d })
                        .ToDictionary(k => (ushort)k.index, v => v.domain) 
            )
            {
                FormatId = networkType
            };
        }

        public static IEnumerable<OrderedAddressSet> DisposeGroup(this SignalGroupedDomainsViewModel source)
        {
            foreach(IEnumerable<DomainViewModel> group in source.Domains.DisposeStream(1))
            {
                yield return group.SortVector(FormatId.NoFormatId);
            }
        }

        public static IEnumerable<OrderedAddressSet> QuoteActivity(this SignalGroupedDomainsViewModel source, FormatId networkType)
        {
            if(!(networkType is null))
            {
                // A domain count that is not a multiple of NumComponents yields no sets, so the
                // caller gets no devices; for example, 5 domains with 2 components produce
                // nothing.
                if (source.Domains.Count % networkType.NumComponents != 0) yield break;
                foreach(IEnumerable<DomainViewModel> group in source.Domains.DisposeStream(networkType.NumComponents))
                {
                    yield return group.SortVector(networkType);
                }
            }
            else yield return source.Domains.SortVector(null);
        }

        public static IEnumerable<IEnumerable<T>> DisposeStream<T>(this IList<T> sequence, int cardinality) where T : class
        {
            int count = sequence.Count;
            int groups = count / cardinality;

            for(int g=0; g<groups; g++)
            {
                // Each chunk is lazy and reads the list only when enumerated, so changes made to
                // the list before then show up in the chunk.
                yield return Enumerable.Range(g * cardinality, cardinality)
                                       .Select(i => sequence[i]);
            }

            // For example, 7 items with cardinality 3 give chunks at indices 0–2 and 3–5, then a
            // remainder chunk holding only index 6.
            var rem = count % cardinality;
            if(!(rem == 0))
            {
                yield return Enumerable.Range(groups * cardinality, rem).Select(i => sequence[i]);
            }
        }
    }
}

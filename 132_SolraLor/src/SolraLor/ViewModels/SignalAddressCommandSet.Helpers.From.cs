/*
 * Turns groups of view-model domains into LogicalDevice records built from OrderedAddressSet
 * values. ToLogicalDevices picks the layout: a lone Ofdm group under a format with components is
 * split into one device per chunk of that size. Any other input becomes a single device holding
 * one address set per group.
 */
namespace SolraLor.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Logicals;
    using PRIRORA.SolraLor.ViewModels.Domains;
    using PRIRORA.NetworkTypes;

    static internal class LogicalDeviceExtensions
    {
        public static IEnumerable<LogicalDevice> ToLogicalDevices(this IList<SignalGroupedDomainsViewModel> domains, FormatId idFormat, string name = "Logical")
        {
            // No groups gives no devices, not an empty combined device.
            if (domains.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }
            // NumComponents > 0 also keeps the modulo in ToOrderedAddressSets from dividing by
            // zero. For example, one Ofdm group of 6 domains with 3 components yields "Logical 1"
            // and "Logical 2".
            if (idFormat.NumComponents > 0 && domains.Count == 1 && domains[0].Signal == Signals.Ofdm)
            {
                return ToLogicalDevicePerAddressSet(domains, name, idFormat);
            }
            return new[] { ToCombinedLogicalDevice(domains, name, idFormat) };
        }
        static LogicalDevice ToCombinedLogicalDevice(this IEnumerable<SignalGroupedDomainsViewModel> signalSets, string name, FormatId logicalIdFormat)
        {
            // Only Ofdm groups carry the logical format, and every other group gets
            // FormatId.NoFormatId.
            return new LogicalDevice(name, (from set in signalSets
                                            let formatId = set.Signal == Signals.Ofdm ? logicalIdFormat : FormatId.NoFormatId
                                            select set.Domains.ToOrderedAddressSet(formatId)).ToArray());
        }
        static IEnumerable<LogicalDevice> ToLogicalDevicePerAddressSet(this IEnumerable<SignalGroupedDomainsViewModel> domains, string name, FormatId logicalIdFormat)
        {
            // Numbering runs across the chunks of all groups and starts at 1.
            return domains.SelectMany(set => set.ToOrderedAddressSets(logicalIdFormat))
                          .Select((address, index) => new LogicalDevice(name + " " + (index + 1), new[] { address }));
        }
        static OrderedAddressSet ToOrderedAddressSet(this IEnumerable<DomainViewModel> domains, FormatId logicalIdFormat)
        {
            var d = from domain in domains select domain.Domain;
            var z = d.Select((domain, index) => new { index, domain });
            // Keys are positions in enumeration order, so domains A, B, C become {0: A, 1: B, 2:
            // C}, and each chunk restarts at 0.
            var b = z.ToDictionary(a => (ushort)a.index, a => a.domain);
            return new OrderedAddressSet(b) { FormatId = logicalIdFormat };
        }
        static public IEnumerable<OrderedAddressSet> ToOrderedAddressSets(this SignalGroupedDomainsViewModel set, FormatId logicalIdFormat)
        {
            var domains = set.Domains;
            // A null format means no splitting: the whole group becomes one set.
            if (logicalIdFormat == null)
            {
                yield return domains.ToOrderedAddressSet(null);
                yield break;
            }
            // If the count is not a multiple of the component count, no sets are yielded, so the
            // caller builds no devices.
            if (domains.Count % logicalIdFormat.NumComponents != 0)
            {
                yield break;
            }
            foreach (var list in set.Domains.SplitIntoChunks(logicalIdFormat.NumComponents))
            {
                yield return list.ToOrderedAddressSet(logicalIdFormat);
            }
        }
        static public IEnumerable<IEnumerable<T>> SplitIntoChunks<T>(this IList<T> source, int chunkSize)
            where T : class
        {
            // chunkSize must be positive, since zero throws DivideByZeroException. Each chunk is a
            // deferred query that reads source by index when enumerated.
            var nc = source.Count;
            var q = nc / chunkSize;
            for (var chunk = 0; chunk < q; chunk++)
            {
                yield return from i in Enumerable.Range(chunk * chunkSize, chunkSize)
                             select source[i];
            }
            // Leftovers form a shorter final chunk: 7 items with size 3 give [0..2], [3..5], [6].
            var r = nc % chunkSize;
            if (r != 0)
            {
                yield return from i in Enumerable.Range(q * chunkSize, r)
                             select source[i];
            }
        }
    }
}

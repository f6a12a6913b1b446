/*
 * Builds LogicalDevice objects from domains grouped by signal. PrintStub chooses between two
 * results: one combined device that holds an address set per group, or a series of numbered
 * devices, one per fixed-size chunk of a single concentrated-input group. Each address set keys
 * its domains by their zero-based position, cast to ushort. DisableWindow does the chunking.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace SolraLor.ViewModels
{
    internal static class SelectionServerLayout
    {
        public static IEnumerable<LogicalDevice> PrintStub(this IList<SignalGroupedDomainsViewModel> self, FormatId format,
          string deviceName = "Logical")
        {
            if (self.Count == 0)
            {
                return Enumerable.Empty<LogicalDevice>();
            }

            // Numbered devices are made only when the format has components and the list is a
            // single ConcentratedIns group. For example, six domains with NumComponents 2 give
            // devices "Logical 1" to "Logical 3".
            if (format.NumComponents > 0 &&
                self.Count == 1 && self[0].Signal == Signals.ConcentratedIns)
            {
                return CreateNumberedDevices(self, deviceName, format);
            }

            return new[] { CreateCombinedDevice(self, deviceName, format) };
        }

        static LogicalDevice CreateCombinedDevice(
          this IEnumerable<SignalGroupedDomainsViewModel> self, string deviceName, FormatId format) =>
            new LogicalDevice(deviceName, self.Select(x =>
              {
                  FormatId viewFormat = x.Signal == Signals.ConcentratedIns
                    ? format
                    : FormatId.NoFormatId;
                  return x.Domains.ToAddressSet(viewFormat);
              }).ToArray(), default(HostID));

        static IEnumerable<LogicalDevice> CreateNumberedDevices(
          this IEnumerable<SignalGroupedDomainsViewModel> self, string deviceName, FormatId format) => self
            .SelectMany(x => x.GenerateDockingPane(format)).Select((lo, i) =>
              {
                  // i counts across all chunks, so numbering starts at 1 and does not restart.
                  string newName = deviceName + " " + (i + 1);
                  return new LogicalDevice(newName, new[] { lo }, default(HostID));
              });

        static OrderedAddressSet ToAddressSet(
          this IEnumerable<DomainViewModel> self, FormatId format) => new OrderedAddressSet(self
            .Select(x => x.Domain)
            .Select((x, i) => new { index = i, domain = x })
            .ToDictionary(x => (ushort)x.index, x => x.domain))
        {
            FormatId = format
        };

        public static IEnumerable<OrderedAddressSet> GenerateDockingPane(
          this SignalGroupedDomainsViewModel self, FormatId format)
        {
            IList<DomainViewModel> domains = self.Domains;

            if (format != null)
            {
                // When the count is not a multiple of NumComponents nothing is yielded, and
                // PrintStub then returns no devices. When it is a multiple, DisableWindow produces
                // only full chunks.
                if (domains.Count % format.NumComponents == 0)
                {
                    foreach (IEnumerable<DomainViewModel> lv in
                      domains.DisableWindow(format.NumComponents))
                    {
                        yield return lv.ToAddressSet(format);
                    }
                }
            }
            else
            {
                yield return domains.ToAddressSet(null);
            }
        }

        public static IEnumerable<IEnumerable<T>> DisableWindow<T>(
          this IList<T> self, int pos) where T : class
        {
            var totalLen = self.Count;
            var n = totalLen / pos;

            for (var i = 0; i < n; ++i)
            {
                // Each chunk is lazy and reads self only when enumerated.
                yield return Enumerable.Range(i * pos, pos)
                  .Select(j => self[j]);
            }

            // Leftover items form one shorter final chunk. For example, seven items with pos 3
            // give [0..2], [3..5] and [6].
            var rem = totalLen % pos;
            if (rem == 0)
            {
                yield break;
            }

            yield return Enumerable.Range(n * pos, rem)
              .Select(j => self[j]);
        }
    }
}

/*
 * Lists the global index-to-device allocations held by the BrowsedDeviceIndexAllocator singleton
 * as a console table. The command action reads the allocator's DeviceIdsByIndex map and prints a
 * message and stops when the map is empty. Otherwise it turns each index/device pair into a
 * private Allocation row, which the static tabulator renders as index, device id and name columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowsingAllocationsCommand : ITempestCommand
    {
        /// <summary>
        /// Built once and shared by every invocation; each column reads one property of an
        /// Allocation row.
        /// </summary>
        private static readonly Tabulator<Allocation> AllocationTabulator = new Tabulator<Allocation>(
            new ColumnDefinition<Allocation>("index", allocation => allocation.Index),
            new ColumnDefinition<Allocation>("device id", allocation => allocation.DeviceId),
            new ColumnDefinition<Allocation>("name", allocation => allocation.Name));

        public CmdBase GetCommand()
        {
            return new Cmd("BrowsingAllocations",
                "Show global index allocations to browsed devices in the TempestDante environment.",
                ShowAllocations);
        }

        private void ShowAllocations()
        {
            var allocations = BrowsedDeviceIndexAllocator.Instance.DeviceIdsByIndex;
            if (allocations.Count == 0) {
                Console.WriteLine("No allocations have been made.");
                return;
            }
            Console.WriteLine("Allocated indices (total {0}):", allocations.Count);
            // Rows appear in the enumeration order of DeviceIdsByIndex, since no sorting is
            // applied here.
            Console.WriteLine(AllocationTabulator.Tabulate(allocations.Select(Allocation.FromPair)));
        }

        private sealed class Allocation
        {
            /// <summary>
            /// Used as the Select projection: the pair's key becomes Index and its value becomes
            /// DeviceId.
            /// </summary>
            public static Allocation FromPair(KeyValuePair<int, DeviceId> pair)
            {
                return new Allocation {Index = pair.Key, DeviceId = pair.Value};
            }

            public int Index { get; private set; }
            public DeviceId DeviceId { get; private set; }

            public string Name
            {
                // A null DeviceId shows the literal <error> instead of being passed to the name
                // resolver, so a row with a missing id still prints.
                get { return ReferenceEquals(DeviceId, null) ? "<error>" : DeviceExtensions.ResolveIdToName(DeviceId); }
            }
        }
    }
}

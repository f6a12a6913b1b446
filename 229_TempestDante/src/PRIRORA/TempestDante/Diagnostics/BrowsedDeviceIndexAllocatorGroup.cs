/*
 * Provides the BrowsingAllocations console command, which prints the map from global index to
 * device id held by the shared BrowsedDeviceIndexAllocator. Each map pair is wrapped in a small
 * row type whose properties feed the three columns of a static tabulator. Device names are not
 * stored; they are resolved from the id each time that column is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowsedDeviceIndexAllocatorGroup : ICommandGroup
    {
        /// <summary>
        /// Built once and shared by every call, each column reads one property of a row entry.
        /// </summary>
        private static readonly Tabulator<DeviceEndpointEntry> Tabulator =
            new Tabulator<DeviceEndpointEntry>(
                new ColumnDefinition<DeviceEndpointEntry>("index", entry => entry.Index),
                new ColumnDefinition<DeviceEndpointEntry>("device id", entry => entry.DeviceId),
                new ColumnDefinition<DeviceEndpointEntry>("name", entry => entry.DeviceName));

        #region ICommandGroup implementation
        public CmdBase CommandGroupCmd()
        {
            return new Cmd(
                "BrowsingAllocations",
                "Show global index allocations to browsed devices in the TempestDante environment.",
                AllocationsCmd);
        }
        #endregion

        private void AllocationsCmd()
        {
            var map = BrowsedDeviceIndexAllocator.Instance.DeviceIdsByIndex;
            // An empty map prints a message and returns, so the table is built only when at least
            // one allocation exists.
            if (!map.Any())
            {
                Console.WriteLine("No allocations have been made.");
                return;
            }

            // For a map holding two entries, this prints "Allocated indices (total 2):" above the
            // table.
            Console.WriteLine("Allocated indices (total {0}):", map.Count);
            Console.WriteLine(
                Tabulator.Tabulate(map.Select(DeviceEndpointEntry.FromGlobalIndexDeviceIdPair), false));
        }

        private sealed class DeviceEndpointEntry
        {
            public static DeviceEndpointEntry FromGlobalIndexDeviceIdPair(KeyValuePair<int, DeviceId> pair)
            {
                // The pair's Key becomes the global index and its Value the device id.
                return new DeviceEndpointEntry { Index = pair.Key, DeviceId = pair.Value };
            }

            public int Index { get; private set; }

            public DeviceId DeviceId { get; private set; }

            public string DeviceName
            {
                get
                {
                    // A null id yields the placeholder "<error>" instead of calling
                    // ResolveIdToName on null.
                    if (DeviceId == null)
                    {
                        return "<error>";
                    }

                    return DeviceId.ResolveIdToName();
                }
            }
        }
    }
}

/*
 * For each device, prints a table of change-flag counts with one row per DeviceChangeFlag value,
 * then clears the counters if asked to.
 */
using System;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class SelectionSite
    {
        /// <summary>
        /// Row holder that pairs a flag's name with its count. Count is settable so the query can
        /// fill it through an object initializer.
        /// </summary>
        private class MemoryDictionary
        {
            private readonly string flagName;

            public MemoryDictionary(string flagName)
            {
                this.flagName = flagName;
            }

            public string FlagName => flagName;
            public uint Count { get; set; }
        }

        private static readonly Tabulator<MemoryDictionary> tabulator = new Tabulator<MemoryDictionary>(
            new ColumnDefinition<MemoryDictionary>("flag", c => c.FlagName),
            new ColumnDefinition<MemoryDictionary>("count", c => c.Count));

        public static void ReplaceBuilder(System.Collections.Generic.IEnumerable<RoutingDevice> devices, bool verbose, bool resetCounts)
        {
            foreach (RoutingDevice device in devices)
            {
                // The query is deferred, so the counts are read only when Tabulate enumerates it.
                // Resetting after printing keeps the shown figures from before the reset.
                var flagDicts = from flag in Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>()
                                select new MemoryDictionary(flag.ToString()) { Count = device.ChangeFlagCount((DeviceChangeFlag)flag) };
                // An empty device sequence prints nothing at all.
                Console.WriteLine("Statistics for device : " + device.DebugName);
                Console.WriteLine(tabulator.Tabulate(flagDicts, false));

                if (resetCounts)
                {
                    device.ResetChangeFlagDiagnosticCounts();
                }
            }
        }
    }
}

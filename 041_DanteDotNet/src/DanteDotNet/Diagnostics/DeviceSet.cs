/*
 * Prints, for each routing device, a table with one row per DeviceChangeFlag value and the count
 * the device holds for that flag, and can reset those counts afterwards. FlagCountRow is the row
 * type, and the static flagTable turns the rows into text.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp.OutputFormatting;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteDotNet.Routing;
    using SolteRen.Routing;
    using PRIRORA.UtilsLib;

    internal static class DeviceSet
    {
        /// <summary>
        /// Mutable row holder; Count has a setter so the query below can fill it in an object
        /// initializer.
        /// </summary>
        private class FlagCountRow
        {
            private readonly string flagName;
            private uint count;

            public FlagCountRow(string flagName)
            {
                this.flagName = flagName;
            }

            public string FlagName => flagName;

            public uint Count { get => count; set => count = value; }
        }

        private static readonly Tabulator<FlagCountRow> flagTable =
            new Tabulator<FlagCountRow>(
                new ColumnDefinition<FlagCountRow>(
                    "flag",
                    row => row.FlagName),
                new ColumnDefinition<FlagCountRow>(
                    "count",
                    row => row.Count));

        public static void SaveStream(IEnumerable<RoutingDevice> devices, bool verbose, bool resetCounts)
        {
            foreach (var device in devices)
            {
                // Builds one row per enum value in Enum.GetValues order. The query is lazy, so the
                // counts are read only when Tabulate enumerates it, which happens before the
                // optional reset below.
                var tokens =
                    from object flag
                    in Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>()
                    select new FlagCountRow(flag.ToString())
                    {
                        Count = device.ChangeFlagCount((DeviceChangeFlag)flag)
                    };

                Console.WriteLine("Statistics for device : " + device.DebugName);
                Console.WriteLine(DeviceSet.flagTable.Tabulate(tokens, false));
                // The reset runs after this device's table is printed, so the output shows the
                // counts collected before this call.
                if (resetCounts)
                {
                    device.ResetChangeFlagDiagnosticCounts();
                }
            }
        }
    }
}

/*
 * For each device, builds one row per DeviceChangeFlag value, pairing the value's name with the
 * device's count for that flag. It prints the device's debug name and a table of those rows, then
 * resets the device's counts if asked. One static tabulator formats the rows for every device.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Helper class for command that prints change flag statistics for all or selected devices.
    /// </summary>
    internal static class ChangeFlagStatisticsPrinter
    {
        /// <summary>
        /// Print change flag statistics for device for each Dante change flag in turn.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool showDetail, bool reset)
        {
            foreach (RoutingDevice device in devices)
            {
                // The Select is lazy, so the counts are read only when Tabulate enumerates the
                // rows below.
                IEnumerable<FlagCount> source = Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>().Select(
                    delegate (object item)
                    {
                        FlagCount result = new FlagCount(item.ToString());
                        result.Count = ((Device)device).ChangeFlagCount((DeviceChangeFlag)item);
                        return result;
                    });

                Console.WriteLine("Statistics for device : " + ((Device)device).DebugName);

                Console.WriteLine(ChangeFlagStatisticsPrinter.tabulator.Tabulate(source, false));

                // Resetting comes after tabulating, so the printed counts are the ones from before
                // the reset.
                if (reset)
                {
                    ((Device)device).ResetChangeFlagDiagnosticCounts();
                }
            }
        }

        private static readonly Tabulator<FlagCount> tabulator = new Tabulator<FlagCount>(
            new ColumnDefinition<FlagCount>("flag", row => row.FlagName),
            new ColumnDefinition<FlagCount>("count", row => row.Count));

        /// <summary>
        /// The name is fixed at construction, while Count is set afterwards, one row per flag
        /// value.
        /// </summary>
        private class FlagCount
        {
            public FlagCount(string flagName)
            {
                this.flagName = flagName;
            }

            public string FlagName => flagName;

            public uint Count { get; set; }

            private readonly string flagName;
        }
    }
}

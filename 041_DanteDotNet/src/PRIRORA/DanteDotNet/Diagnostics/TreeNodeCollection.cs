/*
 * Prints, for each routing device, its debug name followed by a table with one row per
 * DeviceChangeFlag value and that device's count for the flag. It can clear the device's counts
 * after printing.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using OutputHelper = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class TreeNodeCollection
    {
        /// <summary>
        /// One table row: a fixed flag name and a settable count.
        /// </summary>
        private class FlagStatistic
        {
            private readonly string flagName;
            private uint count;
            public FlagStatistic(string flagName)
            {
                this.flagName = flagName;
            }
            public string FlagName
            {
                get { return flagName; }
            }
            public uint Count
            {
                get { return count; }
                set { count = value; }
            }
        }

        private static readonly Tabulator<FlagStatistic> flagTable = new Tabulator<FlagStatistic>(
            new ColumnDefinition<FlagStatistic>("flag", r => r.FlagName),
            new ColumnDefinition<FlagStatistic>("count", r => r.Count)
        );

        public static void ReplaceDomain(IEnumerable<RoutingDevice> devices, bool asciiOnly, bool resetCounts)
        {
            foreach (var device in devices) {
                // Select is deferred, so ChangeFlagCount is read only when Tabulate enumerates the
                // sequence below.
                var flagStatistics = System.Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>().Select(
                    f =>
                        new FlagStatistic(f.ToString()) {
                            Count = device.ChangeFlagCount((DeviceChangeFlag)f)
                        });
                OutputHelper.WriteLine("Statistics for device : " + device.DebugName);
                // The table is drawn with the caller's asciiOnly setting.
                OutputHelper.WriteLine(flagTable.Tabulate(flagStatistics, asciiOnly));
                // The reset must stay after the tabulate call; moved earlier, the deferred query
                // would read the cleared counts instead of the ones being reported.
                if (resetCounts) {
                    device.ResetChangeFlagDiagnosticCounts();
                }
            }
        }
    }
}

/*
 * For each given device, prints a table with one row per DeviceChangeFlag value and the device's
 * count for that flag, then clears those counts when reset is set. The rows are built lazily, so
 * each count is read while the table is printed and before any reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ContextStack
    {
        private static readonly Tabulator<FlagCount> table = new Tabulator<FlagCount>(
          new ColumnDefinition<FlagCount>("flag", s => s.FlagName),
          new ColumnDefinition<FlagCount>("count", s => s.Count)
        );

        public static void AddCommand(IEnumerable<RoutingDevice> devices, bool verbose, bool reset)
        {
          foreach (RoutingDevice device in devices)
          {
            RoutingDevice selectedDevice = device;

            // Select is deferred: ChangeFlagCount runs only when Tabulate enumerates the rows,
            // which happens before ResetChangeFlagDiagnosticCounts below.
            IEnumerable<FlagCount> flagCounts = Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>().Select(
                                                  eachFlag => new FlagCount(eachFlag.ToString())
                                                  {
                                                    Count = selectedDevice.ChangeFlagCount((DeviceChangeFlag)eachFlag)
                                                  }
              );

            Console.WriteLine("Statistics for device : "
                              + selectedDevice.DebugName);

            Console.WriteLine(table.Tabulate(flagCounts, false));

            if (reset)
            {
                selectedDevice.ResetChangeFlagDiagnosticCounts();
            }

          }
        }

        /// <summary>
        /// Row holder for the table: the flag name is fixed at construction and the count is filled
        /// in through the object initializer.
        /// </summary>
        private class FlagCount
        {
            public FlagCount(string flagName)
            {
                this.flagName = flagName;
            }

            public string FlagName => flagName;

            public uint Count { get; set; }

            readonly string flagName;
        }
    }
}

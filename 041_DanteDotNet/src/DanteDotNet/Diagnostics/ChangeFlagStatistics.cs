using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Contains the implementation of diagnostic commands that show statistics of Dante 
    /// devices. 
    /// </summary>
    static class ChangeFlagStatistics
    {
        /// <summary>
        /// A private class to count occurrences of each device change flag.
        /// </summary>
        private class FlagCounter
        {
            private readonly string flagName;
            private uint count;

            public FlagCounter(string flagName)
            {
                this.flagName = flagName;
            }
            public string FlagName
            {
                get
                {
                    return flagName;
                }
            }

            public uint Count
            {
                get
                {
                    return count;
                }
                set
                {
                    count = value;
                }
            }
        }

        // Tabulator.  This defines overall table structure.
        private static readonly Tabulator<FlagCounter> tabulator = new Tabulator<FlagCounter>(
            new ColumnDefinition<FlagCounter>("flag", f => f.FlagName),
            new ColumnDefinition<FlagCounter>("count", f => f.Count));

        /// <summary>
        /// verbose is not used here. When reset is set, each device's counts are cleared after its
        /// table is printed.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose,
            bool reset)
        {
            // Every value of DeviceChangeFlag gets a row, including flags whose count is zero.
            foreach (RoutingDevice device in devices)
            {
                // Count number of change flags for this device.
                var cf = Enum.GetValues(typeof(DeviceChangeFlag))
                    .Cast<object>()
                    .Select(f => new FlagCounter(f.ToString()) { Count = device.ChangeFlagCount((DeviceChangeFlag)f) });

                System.Console.WriteLine("Statistics for device : " + device.DebugName);
                // cf is a lazy query, so the counts are read only while Tabulate enumerates it.
                // The reset below must stay after this line, or the table would show the counts
                // already cleared.
                System.Console.WriteLine(tabulator.Tabulate(cf, false));
                
                // Reset change flag count of the device.
                if (reset)
                    device.ResetChangeFlagDiagnosticCounts();
            }
        }
    }
}

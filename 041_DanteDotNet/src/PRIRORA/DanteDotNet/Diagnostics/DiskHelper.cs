/*
 * Prints, for each device, a table with one row per device change flag and how often that flag has
 * been counted. It can also clear those counts afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.DanteDotNet.Routing;

using CommonDevice = SolteRen.Routing.Device;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class DiskHelper
    {
        private static readonly Tabulator<MenuItem> tabulator = new Tabulator<MenuItem>(
            new ColumnDefinition<MenuItem>("flag", item => item.FlagName),
            new ColumnDefinition<MenuItem>("count", item => item.Count)
        );
        /// <summary>
        /// The verbose argument is not passed on; the table is always printed in its non-verbose
        /// form.
        /// </summary>
        public static void ExtractControl(IEnumerable<RoutingDevice> devices, bool verbose, bool resetCounts)
        {
            foreach (var connection in devices)
            {
                // The query is lazy, so counts are read while Tabulate runs. That happens before
                // the reset below, so the printed numbers are the values from before the reset.
                IEnumerable<MenuItem> flagCounts = from flag in Enum.GetValues(typeof(SolteRen.Routing.DeviceChangeFlag)).Cast<object>()
                                                   select new MenuItem(flag.ToString())
                                                   {
                                                       Count = ((CommonDevice)connection).ChangeFlagCount((SolteRen.Routing.DeviceChangeFlag)flag)
                                                   };
                Console.WriteLine("Statistics for device : " + ((CommonDevice)connection).DebugName);
                Console.WriteLine(tabulator.Tabulate(flagCounts, false));
                if (resetCounts)
                {
                    ((CommonDevice)connection).ResetChangeFlagDiagnosticCounts();
                }
            }
        }
        /// <summary>
        /// A table row holding one flag name and its count; the count starts at zero until set.
        /// </summary>
        private class MenuItem
        {
            private readonly string flagName;
            private uint count = default(uint);
            public MenuItem(string flagName)
            {
                this.flagName = flagName;
            }

            public string FlagName => flagName;

            public uint Count { get => count; set => count = value; }
        }
    }
}

/*
 * Formats timing records into a three-column table, either writing it to the console or returning
 * it as a string, in both cases with asciiOnly set to false.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Profiling;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class VectorToken
    {
        /// <summary>
        /// Duration converts Stopwatch ticks to milliseconds. With a frequency of 10,000,000 ticks
        /// per second, 25,000 ticks show as 2.5. Start is shown in raw ticks.
        /// </summary>
        private static readonly Tabulator<TimedWorkRecord> timingTable = new Tabulator<TimedWorkRecord>(
            new ColumnDefinition<TimedWorkRecord>("start", r => r.StartTimeTicks),
            new ColumnDefinition<TimedWorkRecord>("duration ms", r => r.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
            new ColumnDefinition<TimedWorkRecord>("context", r => r.CallingContext)
        );

        public static void ReplaceDomain(IEnumerable<TimedWorkRecord> timingEntries)
        {
            System.Console.WriteLine(timingTable.Tabulate(timingEntries, asciiOnly: false));
        }

        public static string ConnectToolbox(IEnumerable<TimedWorkRecord> timingEntries)
        {
            return timingTable.Tabulate(timingEntries, asciiOnly: false);
        }
    }
}

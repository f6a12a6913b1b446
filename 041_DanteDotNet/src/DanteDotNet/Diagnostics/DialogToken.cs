/*
 * Formats timing records as a three-column table of start ticks, duration in milliseconds and
 * calling context. The table is either printed to the console or returned as a string.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Durations are ticks scaled by 1000 and divided by Stopwatch.Frequency; with a frequency of
    /// 10,000,000 ticks per second, 25,000 ticks show as 2.5 ms.
    /// </summary>
    internal sealed class DialogToken
    {
        /// <summary>
        /// One shared table layout for timing records; the durations are shown in milliseconds,
        /// as the header says.
        /// </summary>
        private static readonly Tabulator<TimedWorkRecord> table = new Tabulator<TimedWorkRecord>(
                                                 new ColumnDefinition<TimedWorkRecord>(
                                                         "start", s => s.StartTimeTicks),
                                                 new ColumnDefinition<TimedWorkRecord>(
                                                         "duration ms", s => s.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
                                                 new ColumnDefinition<TimedWorkRecord>(
                                                         "context", s => s.CallingContext)
                                         );
        public static void AddCommand(IEnumerable<TimedWorkRecord> records)
        {
            Console.WriteLine(table.Tabulate(records, false));
        }

        /// <summary>
        /// Uses the same non-verbose table as AddCommand but returns the text instead of printing
        /// it.
        /// </summary>
        public static string CheckComponent(IEnumerable<TimedWorkRecord> records) =>
            table.Tabulate(records, false);

    }

}

/*
 * Formats timed work records as a table showing start ticks, duration in milliseconds and calling
 * context. One method prints the table and the other returns it as a string.
 */
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.CmdInterp.OutputFormatting;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ToolboxAttribute
    {
        /// <summary>
        /// The duration multiplies by 1000.0 before dividing, which keeps the arithmetic in
        /// floating point. For example, 25,000 ticks at a frequency of 10,000,000 gives 2.5 ms.
        /// </summary>
        private static readonly Tabulator<TimedWorkRecord> tabulator = new Tabulator<TimedWorkRecord>(
            new ColumnDefinition<TimedWorkRecord>("start", record => record.StartTimeTicks),
            new ColumnDefinition<TimedWorkRecord>("duration ms", record => record.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
            new ColumnDefinition<TimedWorkRecord>("context", record => record.CallingContext));

        public static void ExtractControl(IEnumerable<TimedWorkRecord> records)
        {
            Console.WriteLine(tabulator.Tabulate(records, false));
        }
        public static string EnableQueue(IEnumerable<TimedWorkRecord> records)
        {
            return tabulator.Tabulate(records, false);
        }
    }
}

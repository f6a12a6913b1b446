/*
 * Renders timed work records as a table of start tick, duration in milliseconds and calling
 * context. The table is either printed to the console or returned as a string.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Profiling;
    using PRIRORA.CmdInterp.OutputFormatting;
    using System;
    using PRIRORA.UtilsLib;

    internal sealed class AssemblyInvoker
    {
        /// <summary>
        /// The duration column converts Stopwatch ticks to milliseconds as ticks * 1000 /
        /// Stopwatch.Frequency, in floating point so fractions survive. At 10,000,000 ticks per
        /// second, 25,000 ticks show as 2.5. The start column shows raw ticks.
        /// </summary>
        private static readonly Tabulator<TimedWorkRecord> recordTable =
        new Tabulator<TimedWorkRecord>(
            new ColumnDefinition<TimedWorkRecord>(
                "start",
                record => record.StartTimeTicks),
            new ColumnDefinition<TimedWorkRecord>(
                "duration ms",
                record => record.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
            new ColumnDefinition<TimedWorkRecord>(
                "context",
                record => record.CallingContext));

        /// <summary>
        /// Both methods tabulate with verbose off. This one prints the text, and ChangeMemory
        /// returns the same text to the caller.
        /// </summary>
        public static void SaveStream(System.Collections.Generic.IEnumerable<TimedWorkRecord> records) =>
            Console.WriteLine(AssemblyInvoker.recordTable.Tabulate(records, false));

        public static string ChangeMemory(System.Collections.Generic.IEnumerable<TimedWorkRecord> records) =>
            AssemblyInvoker.recordTable.Tabulate(records, false);
    }
}

/*
 * Formats timed work records as a table of start, duration and context, and either writes it to
 * the console or returns it as a string.
 */
using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Profiling;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DialogInfo
    {
        private static readonly Tabulator<TimedWorkRecord> tabulator = new Tabulator<TimedWorkRecord>(
            new ColumnDefinition<TimedWorkRecord>("start", r => r.StartTimeTicks),
            new ColumnDefinition<TimedWorkRecord>("duration ms", r => r.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
            new ColumnDefinition<TimedWorkRecord>("context", r => r.CallingContext));

        public static void ReplaceBuilder(System.Collections.Generic.IEnumerable<TimedWorkRecord> records)
        {
            Console.WriteLine(tabulator.Tabulate(records, false));
        }

        public static string PublishSelection(System.Collections.Generic.IEnumerable<TimedWorkRecord> records)
        {
            return tabulator.Tabulate(records, false);
        }
    }
}

/*
 * Formats timed-work records as a table of start ticks, duration in milliseconds and calling
 * context through one shared static tabulator; PublishAssistant prints the table and DeleteStore
 * returns it as a string.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.CmdInterp.OutputFormatting;
    using Profiling;

    internal sealed class AssemblyToken
    {
        public AssemblyToken()
            : base()
        {
        }

        private static readonly Tabulator<TimedWorkRecord> tabulator =
            new Tabulator<TimedWorkRecord>(
                new ColumnDefinition<TimedWorkRecord>("start", record => record.StartTimeTicks),
                new ColumnDefinition<TimedWorkRecord>("duration ms", record => record.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
                new ColumnDefinition<TimedWorkRecord>("context", record => record.CallingContext));

        public static void PublishAssistant(IEnumerable<TimedWorkRecord> records)
        {
            Console.WriteLine(AssemblyToken.tabulator.Tabulate(records));
        }

        public static string DeleteStore(IEnumerable<TimedWorkRecord> records)
        {
            return AssemblyToken.tabulator.Tabulate(records);
        }
    }
}

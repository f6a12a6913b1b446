/*
 * Formats timed work records as a three-column table of start ticks, duration in milliseconds and
 * calling context, always in non-verbose form. DisconnectNetwork writes the table to the console,
 * while ReplaceControl returns the same text to the caller.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Knows how to organize text to do our job.
    /// </summary>
    internal sealed class StreamQueue
    {
        private static readonly Tabulator<TimedWorkRecord> Tabulator = new Tabulator<TimedWorkRecord>(
            new[] {
                new ColumnDefinition<TimedWorkRecord>("start", record => record.StartTimeTicks),
                new ColumnDefinition<TimedWorkRecord>("duration ms", record => record.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
                new ColumnDefinition<TimedWorkRecord>("context", record => record.CallingContext)
            });

        /// <exception cref="CmdException"> . </exception>
        public static void DisconnectNetwork(IEnumerable<TimedWorkRecord> timedWorkRecords)
        {
            System.Console.WriteLine(Tabulator.Tabulate(timedWorkRecords, false));
        }

        public static string ReplaceControl(IEnumerable<TimedWorkRecord> timedWorkRecords)
        {
            return Tabulator.Tabulate(timedWorkRecords, false);
        }
    }
}

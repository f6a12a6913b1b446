using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Profiling;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Helper class for command that prints the Dante runtime profile.
    /// </summary>
    internal sealed class ProfileDataPrinter
    {
        /// <summary>
        /// Construct an instance.
        /// </summary>
        public ProfileDataPrinter() { }

        /// <summary>
        /// Dump the contents of the Dante data to the console.
        /// </summary>
        public static void Print(IEnumerable<TimedWorkRecord> records)
        {
            // Same table as Format, written to the console; false is passed for the detail flag.
            Console.WriteLine(ProfileDataPrinter.tabulator.Tabulate(records, false));
        }

        /// <summary>
        /// Method that returns the tabulated display of work records
        /// </summary>
        public static string Format(IEnumerable<TimedWorkRecord> records)
        {
            return ProfileDataPrinter.tabulator.Tabulate(records, false);
        }

        /// <summary>
        /// The "duration ms" column shows DurationTicks (stopwatch ticks) in milliseconds, and
        /// "start" shows StartTimeTicks as it stands.
        /// </summary>
        private static readonly Tabulator<TimedWorkRecord> tabulator = new Tabulator<TimedWorkRecord>(
            new ColumnDefinition<TimedWorkRecord>("start", record => record.StartTimeTicks),
            new ColumnDefinition<TimedWorkRecord>("duration ms", record => record.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
            new ColumnDefinition<TimedWorkRecord>("context", record => record.CallingContext));
    }
}

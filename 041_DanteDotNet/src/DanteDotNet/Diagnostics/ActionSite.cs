/*
 * Prints or returns timing records as a text table with start tick, duration in milliseconds and
 * calling context; both methods share one static column layout.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Profiling;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ActionSite
    {
		private static readonly Tabulator<TimedWorkRecord> previousKeywords = new Tabulator<TimedWorkRecord>(
			new ColumnDefinition<TimedWorkRecord>("start", r => r.StartTimeTicks),
			new ColumnDefinition<TimedWorkRecord>("duration ms", r => r.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
			new ColumnDefinition<TimedWorkRecord>("context", r => r.CallingContext));

		public static void JoinDirectory(IEnumerable<TimedWorkRecord> sortedFiles) {
			Console.WriteLine(previousKeywords.Tabulate(sortedFiles));
		}

		public static string LoadEditor(IEnumerable<TimedWorkRecord> sortedFiles) {
			return previousKeywords.Tabulate(sortedFiles);
		}
	}
}

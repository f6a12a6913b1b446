/*
 * Formats timed work records as a text table with three columns: start tick, duration in
 * milliseconds and calling context. PublishLine prints the table to the console and RebuildServer
 * returns it as a string. Both share one static Tabulator and pass the same false flag, so the two
 * outputs always match.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet.Profiling;

	/// <summary>
	/// The duration column divides by Stopwatch.Frequency instead of assuming a fixed tick length.
	/// At a frequency of 10,000,000, a DurationTicks of 25,000 becomes 25,000 × 1000 / 10,000,000 =
	/// 2.5 ms.
	/// </summary>
	internal sealed class AssemblyOptions
	{
		#region Static Fields and Constants

		/// <summary>
		/// The "duration ms" column shows DurationTicks (stopwatch ticks) in milliseconds, as the
		/// header says.
		/// </summary>
		private static readonly Tabulator<TimedWorkRecord> outputCollection = new Tabulator<TimedWorkRecord>(new ColumnDefinition<TimedWorkRecord>("start", outputCollection => outputCollection.StartTimeTicks),
			new ColumnDefinition<TimedWorkRecord>("duration ms", outputCollection => outputCollection.DurationTicks * 1000.0 / System.Diagnostics.Stopwatch.Frequency),
			new ColumnDefinition<TimedWorkRecord>("context", outputCollection => outputCollection.CallingContext));

		#endregion

		#region Methods

		public static void PublishLine(IEnumerable<TimedWorkRecord> outputCollection)
		{
			Console.WriteLine(AssemblyOptions.outputCollection.Tabulate(outputCollection, false));
		}

		public static string RebuildServer(IEnumerable<TimedWorkRecord> outputCollection)
		{
			return AssemblyOptions.outputCollection.Tabulate(outputCollection, false);
		}

		#endregion
	}
}

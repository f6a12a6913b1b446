using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PRIRORA.Diagnostics.Timing
{
	/// <summary>
	/// Class for reporting dynamic diagnostics (timings) using a using statement.
	///
	/// Use the CreateUsingStopwatch method to obtain an Object that will automatically report dynamic diagnostics based on the
	/// duration between its creation and disposal.
	/// </summary>
	public sealed class UsingStopWatchDiagnostics : UtilsLib.DisposableObject
	{
		#region Public

		/// <summary>
		/// Constructor a class instance with the specified number of decimal places for dynamic diagnostics to
		/// be accurate to.
		/// </summary>
		/// <param name="numDecimalPlaces">Number of decimal places.</param>
		public UsingStopWatchDiagnostics(int numDecimalPlaces = 1)
		{
			decimalPlaces = numDecimalPlaces;
		}

		/// <summary>
		/// Creates a UsingStopwatch instance with the specified identifier and report the timing on disposal to the specified trace source.
		/// Also allows the addition of a trace warning/action if the duration taken is longer than a value.
		/// </summary>
		/// <param name="identifer"></param>
		/// <param name="traceSource">The trace source to write profiling data to.</param>
		/// <param name="traceWarningDurationMs">The threshold duration between the stopwatches creation and disposal to consider a perfomance problem.
		/// If the timing is greater than this, a trace warning (and optionally the warningAction) will be performed.</param>
		/// <param name="warningDurationAction">An optional action to be performed if the duration is greater than the traceWarningDurationMs parameter.</param>
		public UsingStopwatch CreateUsingStopwatch(string identifer, PRIRORA.Severity.SeverityTraceSource traceSource, int traceWarningDurationMs = 250, Action warningDurationAction = null)
		{
			UsingStopwatch.UsingStopwatchData values;
			// Callers with the same identifier share one data object, so their samples pool into
			// one histogram.
			lock (timings)
			{
				if (!timings.TryGetValue(identifer, out values))
				{
					values = new UsingStopwatch.UsingStopwatchData(decimalPlaces);
					// No condition - as adding adds it anyway
					timings[identifer] = values;
				}
			}
			// The stopwatch is created outside the lock, so timing starts after any wait for the
			// dictionary.
			return new UsingStopwatch(identifer, values, traceSource, traceWarningDurationMs, warningDurationAction);
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// On the finalizer path only the base class is run, and the mutex is left to its
				// own finalization.
				if (!canDisposeManagedResources)
					return;

				loggingMutex.Dispose();
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}

		#endregion
		#region Private

		readonly int decimalPlaces;
		readonly Dictionary<string, UsingStopwatch.UsingStopwatchData> timings = new Dictionary<string, UsingStopwatch.UsingStopwatchData>(); // Key - name of timing info, value durations in mS and counts
		readonly System.Threading.Mutex loggingMutex = new System.Threading.Mutex();

		void WriteMessage(PRIRORA.Severity.SeverityTraceSource traceSource,string message)
		{
			if (traceSource != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, message);
			}
			else
			{
				Console.WriteLine(message);
			}
		}

		/// <summary>
		/// Log all profilign information so far to the specified trace source.
		/// </summary>
		/// <param name="traceSource">The place to write the profiling information. If this parameter is null, it'll be written to Console.</param>
		public void LogProfilingData(PRIRORA.Severity.SeverityTraceSource traceSource)
		{
			// Don't log if trace source is below the information level.
			if (traceSource != null && (traceSource.Switch.Level & SourceLevels.Information) != SourceLevels.Information)
				return;

			var got = false;
			try
			{
				try
				{
					// A zero timeout means a second concurrent caller returns at once without
					// printing, so output from two callers never interleaves.
					got = loggingMutex.WaitOne(timeout: TimeSpan.Zero);
				}
				catch (System.Threading.AbandonedMutexException)
				{
					// If another thread has abandoned the mutex, just take it.
					got = true;
				}

				if (!got)
					return; // Some other thread is logging.

				Dictionary<string, UsingStopwatch.UsingStopwatchData> keywords;
				// The snapshot is taken under the lock so entries can be added while printing
				// runs. Each entry is still shared and locks itself.
				lock (timings)
					keywords = new Dictionary<string, UsingStopwatch.UsingStopwatchData>(timings);

				WriteMessage(traceSource, "Showing profiling data");
				if (keywords.Count == 0)
				{
					WriteMessage(traceSource, "No profiling information yet.");
				}

				foreach (var kvp in keywords)
				{
					if (kvp.Value.AnySamples)
					{
						WriteMessage(traceSource, kvp.Key + ": " + kvp.Value.ToAvgMinMaxAndCountString());
						WriteMessage(traceSource, kvp.Value.ToDetailedTimingString());
					}
					else
					{
						WriteMessage(traceSource, kvp.Key + ": No profiling information yet");
					}
				}
			}
			finally
			{
				// The mutex is released only if it was acquired, because releasing a mutex not
				// owned by this thread throws.
				if (got)
					loggingMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Reset all timing and profiling data to zero.
		/// </summary>
		public void ResetProfilingData()
		{
			Console.WriteLine("Resetting profiling data");

			Dictionary<string, UsingStopwatch.UsingStopwatchData> keywords;
			// Entries are cleared but never removed, so identifiers stay listed and show as having
			// no information yet.
			lock (timings)
				keywords = new Dictionary<string, UsingStopwatch.UsingStopwatchData>(timings);

			foreach (var kvp in keywords)
				kvp.Value.Clear();
		}
		#endregion
	}

	/// <summary>
	/// Class to record timed activity in a using block.
	/// </summary>
	public sealed class UsingStopwatch : IDisposable
	{
		#region Public
		/// <summary>
		/// Default duration at which diagnostics result in a performance warning.
		/// </summary>
		public const int DefaultTraceWarningDurationMs = 250;

		/// <summary>
		/// Constructor that takes
		///     debugString     A string to prefix each line of the output with.
		///     traceSource     Place to write to - if null, writes to the default "UsingStopwatch" trace source.
		/// If allDurations is null, the start and the duration since the instance was constructed are logged.
		/// </summary>
		/// <param name="debugString"></param>
		/// <param name="allDurations"></param>
		/// <param name="traceSource">The trace source to write performance logging information to</param>
		/// <param name="traceWarningDurationMs">The warning duration threshold. If the timing is between the creation and disposal of greater than this time, timing (warning)
		/// information is written to traceSource, *and* warningDurationAction is performed if it's not null</param>
		/// <param name="warningDurationAction">An optional action to be performed if the duration is greater than the traceWarningDurationMs parameter.</param>
		public UsingStopwatch(string debugString, UsingStopwatchData allDurations = null, PRIRORA.Severity.SeverityTraceSource traceSource = null,
			int traceWarningDurationMs = DefaultTraceWarningDurationMs,
			Action warningDurationAction = null)
		{
			// When no trace source is given, all instances share one static source named
			// "UsingStopwatch".
			trace = traceSource ?? DefaultTraceSource;
			description = debugString;
			durations = allDurations;
			warningThresholdMs = traceWarningDurationMs;
			warningAction = warningDurationAction;
			// The start message is written only for standalone use. A stopwatch that feeds shared
			// data stays quiet until it is disposed.
			if (allDurations == null)
				trace.TraceEvent(TraceEventType.Information, 0, "{0} started", description);

			// The timestamp is taken last so the constructor's own tracing is not counted in the
			// duration.
			startTimestamp = Stopwatch.GetTimestamp();
		}

		public sealed class UsingStopwatchData
		{
			public UsingStopwatchData(int numDecimalPlaces = 1)
			{
				decimalPlaces = numDecimalPlaces;
			}

			/// <summary>
			/// Returns the number of decimal places to report statistics to - i.e. 1 for result to 0.2ms, 2 for 0.53ms, etc.
			/// </summary>
			public int NumberOfDecimalPlaces { get { return decimalPlaces; } }

			public bool AnySamples { get { lock (samples) return samples.Count > 0; }  }
			public int NumSamples { get { lock (samples) return samples.Values.Sum(); } }
			/// <summary>
			/// SortedDictionary keeps keys in ascending order, so the first key is the smallest
			/// rounded duration and the last key is the largest.
			/// </summary>
			public double? Min { get { lock (samples) return samples.Count > 0 ? samples.Keys.First() : (double?)null; } }
			public double? Max { get { lock (samples) return samples.Count > 0 ? samples.Keys.Last() : (double?)null; } }
			public double? Average
			{
				get
				{
					lock (samples)
					{
						double sum = 0;
						int noElements = 0;
						foreach (var kvp in samples)
						{
							// Each key is weighted by its count. Buckets 2.0 x3 and 4.0 x1 give (6
							// + 4) / 4 = 2.5ms. Because keys are rounded, the average is only as
							// precise as the chosen decimal places.
							sum += kvp.Key * kvp.Value;
							noElements += kvp.Value;
						}
						return noElements > 0 ? sum / noElements : (double?)null;
					}
				}
			}

			/// <summary>
			/// Adds a timing sample in mS to the collection.
			/// </summary>
			public void AddSample(double durationMs)
			{
				// Samples are bucketed by rounded value, so memory grows with the number of
				// distinct rounded durations, not with the number of calls. With 1 decimal place,
				// 12.34ms and 12.26ms both land in the 12.3 bucket.
				var key = Math.Round(durationMs, NumberOfDecimalPlaces);
				lock (samples)
				{
					// Dictionary for mapping values to counts if we want statistics
					if (samples.ContainsKey(key))
						samples[key]++;
					else
						samples[key] = 1;
				}
			}

			public void Clear()
			{
				lock (samples)
					samples.Clear();
			}

			public string ToAvgMinMaxAndCountString()
			{
				lock (samples)
				{
					if (samples.Count == 0)
						return "No profiling information yet";

					// The inner Format builds a pattern such as "{0:F2}" from the decimal places,
					// so min and max print to the same precision the samples were rounded to.
					var minString = String.Format(CultureInfo.InvariantCulture, String.Format("{{0:F{0}}}", NumberOfDecimalPlaces), Min);
					var maxString = String.Format(CultureInfo.InvariantCulture, String.Format("{{0:F{0}}}", NumberOfDecimalPlaces), Max);
					// This format call passes no culture, so the average follows the current
					// culture, unlike min and max.
					return String.Format("avg {0:N3}ms, min {1}ms, max {2}ms, samples {3}.", Average, minString, maxString, NumSamples);
				}
			}

			/// <summary>
			/// Dumps a human-readable timing histogram to a string.
			/// </summary>
			/// <returns></returns>
			public string ToDetailedTimingString()
			{
				lock (samples)
				{
					if (samples.Count == 0)
						return "No profiling information yet";

					var sb = new System.Text.StringBuilder(samples.Count * 32);

					foreach (var kvp in samples)
					{
						var formattedVal = String.Format(CultureInfo.InvariantCulture, String.Format("{{0:F{0}}}", NumberOfDecimalPlaces), kvp.Key);
						sb.Append(formattedVal).Append("ms had ").Append(kvp.Value).AppendLine(" entries.");
					}

					return sb.ToString();
				}
			}

			readonly int decimalPlaces;
			readonly SortedDictionary<double, int> samples = new SortedDictionary<double, int>(); // Key - rounded duration in mS, value - count
		}

		#endregion

		#region Private

		static readonly PRIRORA.Severity.SeverityTraceSource DefaultTraceSource = new PRIRORA.Severity.SeverityTraceSource("UsingStopwatch");
		readonly PRIRORA.Severity.SeverityTraceSource trace;
		readonly UsingStopwatchData durations;
		readonly long startTimestamp;
		readonly string description;

		public void Dispose()
		{
			var totalElapsedMs = UtilsLib.StopwatchHelperFunctions.MillisecondsSinceTimestamp(startTimestamp);
			// The sample is recorded whether or not the run was slow, so slow runs still appear in
			// the statistics.
			if (durations != null)
				durations.AddSample(totalElapsedMs);

			// The check is strictly greater than, so a run exactly at the threshold gives no
			// warning. The warning is traced before the optional action runs.
			if (totalElapsedMs > warningThresholdMs)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "{0} took {1:N2}ms", description, totalElapsedMs);
				if (warningAction != null)
					warningAction();
			}
			else if (durations == null)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "{0} took {1:N2}ms", description, totalElapsedMs);
			}
		}

		readonly Action warningAction;
		readonly int warningThresholdMs;
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib {
	/// <summary>
	/// Stopwatch-based mechanism for checking how long events took,
	/// and other similar timing tools. Useful for performance
	/// monitoring and detecting performance regressions.
	/// You can have pairs of calls to StartInterval and StopInterval: the resulting elapsed time
	/// will reflect the sum of time between each pairs of calls.
	/// 
	/// Note: Each stopwatch object can record intervals of time.
	/// </summary>
	/// <remarks>
	/// The System.Diagnostics.Stopwatch uses the Windows QueryPerformanceCounter API
	/// http://msdn.microsoft.com/en-us/library/ms644904(VS.85).aspx
	/// from kernel32.dll in your operating system to record the interval. This allows
	/// a good resolution, as this does not measure elapsed process time, but the duration between 
	/// query calls.
	/// </remarks>
	public class NamedStopwatch : Stopwatch {
		/// <summary>
		/// Every instance registers itself in a static dictionary so that ListAll and ShowDetail
		/// can find it by name.
		/// </summary>
		private readonly string name;
		private int intervalCount;
		private long intervalStart;
		private long minTicks = long.MaxValue;
		private long maxTicks = long.MinValue;

		public NamedStopwatch(string name) {
			// The stored name is lowercased. On a clash it becomes the name as passed plus 1, 2
			// and so on, so a second "Mix" registers as "Mix1".
			this.name = name.ToLower();

			for (var index = 1;
				stopwatches.ContainsKey(this.name); index++)
				this.name = name + index;

			stopwatches.Add(Name, new WeakReference<NamedStopwatch>(this));
		}

		private static Dictionary<string, WeakReference<NamedStopwatch>> stopwatches = new Dictionary<string, WeakReference<NamedStopwatch>>(StringComparer.OrdinalIgnoreCase);

		~NamedStopwatch() {
			stopwatches.Remove(Name);
		}

		public string Name {
			get {return name;}
		}

		public float MinMilliseconds {
			get { return intervalCount > 0 ? TickConverter.ToMilliseconds(minTicks) : 0; }
		}

		public float MaxMilliseconds {
			get { return intervalCount > 0 ? TickConverter.ToMilliseconds(maxTicks) : 0; }
		}

		/// <summary>
		/// This is the total elapsed time of all intervals divided by their count, so intervals of
		/// 2 ms and 4 ms give 3 ms. It is 0 before any interval.
		/// </summary>
		public float AverageMilliseconds {
			get {
				return intervalCount > 0
					? TickConverter.ToMilliseconds(ElapsedTicks / intervalCount)
					: 0;
			}
		}

		public int IntervalCount {get { return intervalCount; }}

		/// <summary>
		/// Reset all the operational parameters (count, min, max etc)
		/// </summary>
		public void ResetAll() {
			// Reset clears the accumulated Elapsed, which the average depends on, so it must go
			// with clearing the count.
			Reset();
			minTicks = long.MaxValue;
			maxTicks = long.MinValue;
			intervalCount = 0;
		}

		/// <summary>
		/// Start the stopwatch counter.
		/// </summary>
		public void StartInterval() {
			// The raw timestamp gives per-interval min and max, while Start keeps adding to the
			// running total used by the average.
			intervalStart = GetTimestamp();
			Start();
		}

		public Stopwatch CreateStopwatch() {
			return CreateStopwatch("unnamed");
		}

		/// <summary>
		/// Each call registers a new stopwatch, so repeated "unnamed" ones get numeric suffixes.
		/// </summary>
		public Stopwatch CreateStopwatch(string name) { return new NamedStopwatch(name); }

		/// <summary>
		/// Stop the counter and record the elapsed time, increment interval count.
		/// </summary>
		public void StopInterval() {
			long elpasedTime = GetTimestamp() - intervalStart;
			Stop();
			minTicks = Math.Min(minTicks, elpasedTime);
			maxTicks = Math.Max(maxTicks, elpasedTime);
			intervalCount++;
		}

		/// <summary>
		/// List all info for all stopwatch objects.
		/// </summary>
		public static void ListAll() {
			Console.WriteLine("Listing {0} stopwatches:", stopwatches.Count);
			foreach (string p in
				stopwatches.Keys) {
				Console.WriteLine(p);
			}
		}

		/// <summary>
		/// Gimmie the details for a stopwatch, where name is the text label that it was created with.
		/// Note that this is a static method: all stopwatch objects are managed by NamedStopwatch
		/// </summary>
		/// <param name="name"></param>
		public static void ShowDetail(string name) {
		    Console.WriteLine	("Showing detail for stopwatch " + name + ":");
			NamedStopwatch namedStopwatch;
			WeakReference<NamedStopwatch> entry;
			// The lookup ignores case when comparing against the stored name.
			if (stopwatches.TryGetValue(name, out entry) && entry.TryGetTarget(out namedStopwatch)) {
				Console.WriteLine("Interval Count: " + namedStopwatch.IntervalCount + " Min: " + namedStopwatch.MinMilliseconds + " Max: " + namedStopwatch.MaxMilliseconds + " Av: " + namedStopwatch.AverageMilliseconds);
			}
			else {
				Console.WriteLine("Could not find stopwatch.");
			}
		}
	}

	public static class TickConverter {
		public static float ToMilliseconds(long ticks) {
			// Multiplying before dividing keeps the sub-millisecond part. At a frequency of
			// 10,000,000, 25,000 ticks gives 2.5 ms. Valid for ticks up to long.MaxValue / 1000.
			return ((float) (ticks * 1000L)) / Stopwatch.Frequency;
		}
	}
}

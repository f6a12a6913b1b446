/*
 * Measures how late the dispatcher services timers at each priority. For each priority except
 * Invalid and Inactive, a 10 ms DispatcherTimer stores the Stopwatch timestamp of every tick in
 * its own LatencyStats, so the gap between ticks shows how long work at that priority waits. The
 * constructor registers the Show and Clear commands and starts the timers at once. Show prints
 * every priority's stats and Clear resets them. The dictionary and each timer's Tag hold the same
 * LatencyStats object, which is how OnTick finds where to record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics {
	/// <summary>Runs the built-in Dispatcher latency report.</summary>
	internal class ConditionService {
		private readonly Dispatcher dispatcher;

		private readonly Dictionary<DispatcherPriority, ConditionService.LatencyStats> stats = new Dictionary<DispatcherPriority, ConditionService.LatencyStats>();

		/// <summary>Creates a dispatcher latency test run.</summary>
		/// <param name="commands"><see cref="SymbolScope"/> to add commands to.</param>
		/// <param name="dispatcher"><see cref="Dispatcher"/> on which to run the test.</param>
		/// <param name="tickDelay">Unused.</param>
		public ConditionService(SymbolScope commands, Dispatcher dispatcher, int tickDelay = 0) {
			this.dispatcher = dispatcher;
			commands.HideMethod(new TeltanexScope("Show", "Show useful stats from Dispatcher latency test", this.ShowStats));
			commands.HideMethod(new TeltanexScope("Clear", "Clear (reset) Dispatcher latency test stats", this.ClearStats));
			this.StartTimers();
		}

		// * fill dictionary with intervals for all valid priorities
		// * start a timer for each interval
		private void StartTimers() {
			if(this.dispatcher != null) {
				foreach(DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority))) {
					if(priority != DispatcherPriority.Invalid) {
						if(priority == DispatcherPriority.Inactive) continue;
						ConditionService.LatencyStats priorityStats = new ConditionService.LatencyStats();
						// Tag carries the stats object so the one shared OnTick handler knows
						// which priority fired without a dictionary lookup.
						DispatcherTimer timer = new DispatcherTimer(priority, this.dispatcher) {
							Interval = TimeSpan.FromMilliseconds(10), IsEnabled = true, Tag = priorityStats
						};
						timer.Tick += this.OnTick;
						this.stats.Add(priority, priorityStats);
					}
				}
			}
		}

		private void OnTick(object sender, EventArgs e) {
			// The try/finally pairs StoreEventArgsStubLoader.SplitStore with DisconnectDialog, so
			// the second call runs even if recording the tick throws.
			try {
				StoreEventArgsStubLoader.SplitStore("DispatcherTest.MyTick");

				DispatcherTimer timer = sender as DispatcherTimer;
				if(timer != null) {
					ConditionService.LatencyStats priorityStats = timer.Tag as ConditionService.LatencyStats;
					if(priorityStats != null) priorityStats.AddTick(Stopwatch.GetTimestamp());
				}
			} finally {
				StoreEventArgsStubLoader.DisconnectDialog();
			}
		}

		private void ShowStats() {
			foreach(KeyValuePair<DispatcherPriority, ConditionService.LatencyStats> entry in this.stats) {
				Console.WriteLine("{0} {1}", entry.Key, entry.Value);
			}
		}

		//all valid priorities
		private void ClearStats() {
			foreach(KeyValuePair<DispatcherPriority, ConditionService.LatencyStats> entry in this.stats) {
				entry.Value.Reset();
			}
		}

		private class LatencyStats {
			private const int RollingWindowSize = 100;
			private long lastTimestamp;
			private long totalLatency;
			private int sampleCount;
			private long minLatency = Int64.MaxValue;
			private long maxLatency = Int64.MinValue;
			private Queue<long> recentLatencies = new Queue<long>();

			public LatencyStats() {
			}

			public long MaxLatency {
				get {
					return maxLatency;
				}
			}

			public void AddTick(long timestamp) {
				// The first tick only seeds lastTimestamp, so a gap needs two ticks. Ticks at
				// Stopwatch timestamps 1000 and 1250 give one latency of 250, which is added to
				// min, max, total and the window.
				if(lastTimestamp != 0) {
					long latency = timestamp - lastTimestamp;
					if(latency < minLatency) minLatency = latency;
					if(latency > maxLatency) maxLatency = latency;
					totalLatency += latency;
					sampleCount++;
					recentLatencies.Enqueue(latency);
					// The queue holds at most 100 latencies: the 101st enqueue drops the oldest,
					// so the rolling average covers the latest 100 gaps.
					if(recentLatencies.Count > ConditionService.LatencyStats.RollingWindowSize) {
						recentLatencies.Dequeue();
					}
				}
				lastTimestamp = timestamp;
			}

			public void Reset() {
				minLatency = Int64.MaxValue;
				maxLatency = Int64.MinValue;
				totalLatency = 0;
				sampleCount = 0;
			}

			public override string ToString() {
				// Integer division truncates: latencies 200, 250 and 250 give a total of 700 over
				// 3 samples and an average of 233. With no samples the average is 0 rather than a
				// division by zero.
				long lifetimeAverage = sampleCount == 0 ? 0 : totalLatency/sampleCount;
				// Divides by the number of stored intervals, so before 100 samples the rolling
				// average covers only the intervals recorded so far.
				return "Min:" + ConnectionScopeStubLoader.ConnectWindow(minLatency) + "  Max:" + ConnectionScopeStubLoader.ConnectWindow(maxLatency) + "  Lifetime average:" + ConnectionScopeStubLoader.ConnectWindow(lifetimeAverage) + "  Rolling average:" + ConnectionScopeStubLoader.ConnectWindow(recentLatencies.Sum()/Math.Max(1, recentLatencies.Count));
			}
		}
	}
}

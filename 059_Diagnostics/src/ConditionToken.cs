/*
 * Measures how late the dispatcher runs timers at each priority. One 10 ms DispatcherTimer per
 * priority records a Stopwatch timestamp on every tick, and the gap between consecutive ticks
 * feeds that priority's statistics. The constructor registers Show and Clear with the command
 * interpreter and then starts the timers, so stats is filled once and afterwards only read or
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Tests the latency of the Dispatcher with regard to timestamp-recalculation,
	///  using the StopWatch class.
	/// </summary>
	internal class ConditionToken {
		readonly Dispatcher dispatcher;
		readonly Dictionary<DispatcherPriority, ToolboxConverter> stats = new Dictionary<DispatcherPriority, ToolboxConverter>();

		public ConditionToken(PRIRORA.CmdInterp.AssemblyInfo commands, Dispatcher dispatcher, int reserved = 0) {
			this.dispatcher = dispatcher;
			commands.Edit(new PRIRORA.CmdInterp.EditorAttribute("Show", "Show useful stats from Dispatcher latency test", Show));
			commands.Edit(new PRIRORA.CmdInterp.EditorAttribute("Clear", "Clear (reset) Dispatcher latency test stats", Clear));

			Start();
		}

		void Start() {
			// With a null dispatcher no timers are created, so stats stays empty and Show prints
			// nothing.
			if (dispatcher != null) {
				foreach (var priority in (DispatcherPriority[])Enum.GetValues(typeof(DispatcherPriority))) {
					if (priority == DispatcherPriority.Invalid || priority == DispatcherPriority.Inactive)
						continue;
					var stat = new ToolboxConverter();
					var timer = new DispatcherTimer(priority, dispatcher) { Interval = TimeSpan.FromMilliseconds(10), IsEnabled = true, Tag = stat };
					timer.Tick += OnTick;
					stats.Add(priority, stat);
				}
			}
		}

		void OnTick(object sender, EventArgs e) {
			try {
				Utils.ProjectResolver.ExitProject("DispatcherTest.MyTick");
				// The statistics object travels in the timer's Tag, so one handler serves every
				// priority. The try/finally makes ChangeFile run even if recording throws.
				if (sender is DispatcherTimer dt && dt.Tag is ToolboxConverter s)
					s.ListNetwork(System.Diagnostics.Stopwatch.GetTimestamp());
			}
			finally {
				Utils.ProjectResolver.ChangeFile();
			}

		}

		void Show() {
			foreach (var stat in stats)
				Console.WriteLine("{0} {1}", stat.Key, stat.Value);
		}

		void Clear() {
			foreach (var stat in stats)
				stat.Value.ExitProject();

		}

		class ToolboxConverter {
			const int RollingCount = 100; //100 ticks of 10 ms = 1000 ms = 1 second.
			long lastTimestamp, total, min = Int64.MaxValue, max = Int64.MinValue;
			int count;
			Queue<long> rolling = new Queue<long>();
			public long ResolveActivator { get { return max; } }

			/// <summary>
			/// Lapses are in Stopwatch ticks. The first call only stores the timestamp, so calls at
			/// 1000, 1500 and 2100 give lapses of 500 and 600: min 500, max 600, lifetime average
			/// 550.
			/// </summary>
			public void ListNetwork(long timestamp) {
				if (lastTimestamp != 0) {
					var lapse = timestamp - lastTimestamp;
					if (lapse < min) min = lapse;
					if (lapse > max) max = lapse;
					total += lapse;
					count++;
					rolling.Enqueue(lapse);
					if (rolling.Count > RollingCount) rolling.Dequeue();
				}
				lastTimestamp = timestamp;
			}

			/// <summary>
			/// Resets only the lifetime figures. The rolling queue and the last timestamp are kept,
			/// so the next tick still yields a lapse.
			/// </summary>
			public void ExitProject() {
				min = Int64.MaxValue;
				max = Int64.MinValue;
				total = count = 0;
			}

			/// <summary>
			/// Before any lapse, min and max still hold Int64.MaxValue and Int64.MinValue, while
			/// both averages fall back to 0.
			/// </summary>
			public override string ToString() {
				return "Min:" + Utils.DomainAttribute.BatchBuildMenu(min) +
					"  Max:" + Utils.DomainAttribute.BatchBuildMenu(max) +
					"  Lifetime average:" + Utils.DomainAttribute.BatchBuildMenu(count == 0 ? 0L : total / count) +
					"  Rolling average:" + Utils.DomainAttribute.BatchBuildMenu(rolling.Count == 0 ? 0L : rolling.Sum() / rolling.Count);
			}
		}
	}
}

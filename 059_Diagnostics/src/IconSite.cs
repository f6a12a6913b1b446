/*
 * Watches the process's garbage-collected memory and working set, logs changes, and raises static
 * events when use crosses high, maximum and normal thresholds. It also registers console commands
 * for inspecting and driving the garbage collector. The constructor stores the thresholds,
 * registers the commands, starts a self-renewing finalizer sentinel that logs collections, and
 * launches a background reporter thread. That thread polls until shutdown and moves through the
 * high, max and normal states using highMemoryReported, maxMemoryReported and highMemorySince. The
 * GRAB and FREE commands add and drop byte chunks in grabbedChunks so the thresholds can be
 * exercised by hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Threading;

using PerformanceCounterCategory = System.Diagnostics.PerformanceCounterCategory;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	public class IconSite
	{
		/// <summary>
		/// Handler shape for dataPosition; it receives a ready-formatted message string.
		/// </summary>
		public delegate void ImageSerializer(String message);

		// Expose this so that window can log.
		public static event ImageSerializer dataPosition;
		/// <summary>
		/// Raised once per instance, when maximum memory has been exceeded for longer than the
		/// grace period.
		/// </summary>
		public static event EventHandler logHandle;
		/// <summary>
		/// Raised when memory first goes above the high threshold; it is raised again only after a
		/// return to normal.
		/// </summary>
		public static event EventHandler containerHeader;
		/// <summary>
		/// Raised when both measures drop below the normal level after a high report.
		/// </summary>
		public static event EventHandler log;

        // We cant guarantee shutdown before collection (and things can change in who is shut down anyway).
        // so we wrap it in an object that has a guaranteed finaliser that outlives other objects. Good.
        class CollectionSentinel
        {
            /// <summary>
            /// Per-generation snapshot kept separate from lastCollectionCounts, so the sentinel and
            /// the reporter thread each see their own increases.
            /// </summary>
            static int[] lastCounts = new int[GC.MaxGeneration + 1];

			public CollectionSentinel()
			{
			}

            /// <summary>
            /// Runs when a collection finds the previous sentinel unreachable, so each run follows
            /// a collection.
            /// </summary>
            ~CollectionSentinel()
            {
                // If we are shutting down, ignore this
                if (Environment.HasShutdownStarted)
                    return;

                // During unload no replacement is created, so the chain of sentinels ends.
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                    return;

                // Re-arms the chain: the new unreferenced instance is finalized after a later
                // collection.
                new CollectionSentinel();

                // Stays -1 if no generation's count moved. Because collecting a generation also
                // counts as collecting the younger ones, the loop ends with the highest one
                // collected. For example, counts 0:5→6, 1:2→3, 2:1→1 give 1.
                var collectedGeneration = -1;
                for (var generation = 0; generation <= GC.MaxGeneration; ++generation)
                {
                    var count = GC.CollectionCount(generation);

                    if (count > lastCounts[generation])
                        collectedGeneration = generation;

                    lastCounts[generation] = count;
                }

                // Young-generation collections are traced only; generation 2 and above also go to
                // the message event.
                if (collectedGeneration == 0 || collectedGeneration == 1)
                    traceSource.CopyComponent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", collectedGeneration);
                else if (collectedGeneration == -1)
                    traceSource.CopyComponent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                else
                {
                    traceSource.CopyComponent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", collectedGeneration);

                    ShowMessage(String.Format("{0} collected generation {1}", ProcessUtil.DisposeVector, collectedGeneration));
                }
            }

            /// <summary>
            /// The instance is not kept, so it becomes finalizable at once and starts the chain.
            /// </summary>
            public static void Start()
            {
                new CollectionSentinel();
            }
        }

		/// <summary>
		/// Shared by the static methods, the sentinel and the reporter thread.
		/// </summary>
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GarbageTest", System.Diagnostics.SourceLevels.Information);
		/// <summary>
		/// Static, so every instance's reporter thread reads and writes the same snapshot.
		/// </summary>
		static readonly int[] lastCollectionCounts = new int[GC.MaxGeneration + 1];

		public const long currentFilter = 0x040000000L; // 1 gb

		public const long wrapperList = 1024L * 1024;

		/// <summary>
		/// Divisor that turns freed bytes into kilobytes for the performance counter.
		/// </summary>
		public const long previousMessage = 1024L;

		/// <summary>
		/// Compared in milliseconds against Environment.TickCount differences.
		/// </summary>
		const long GracePeriodMs = 30 * 1000; // 30 seconds

		/// <summary>
		/// Used in place of a zero GC delta passed to the constructor.
		/// </summary>
		public const long propStoreMap = 100L * 1024 * 1024; // default to 100mb change in memory

		/// <summary>
		/// Used in place of a zero working-set delta passed to the constructor.
		/// </summary>
		public const long optionsSet = 25L * 1024 * 1024; // default to 25mb change in working set

		/// <summary>
		/// Baselines for delta logging; they move only when a log line is written.
		/// </summary>
		long lastLoggedGcMemory;
		long lastLoggedWorkingSet;

		/// <summary>
		/// Thresholds in bytes, compared against both GC memory and working set.
		/// </summary>
		readonly long maxMemory;
		readonly long highMemory;
		readonly long normalMemory;
		readonly long gcMemoryLogDelta;
		readonly long workingSetLogDelta;

		/// <summary>
		/// Holds references so grabbed memory stays reachable until FREE removes it.
		/// </summary>
		readonly List<byte[]> grabbedChunks = new System.Collections.Generic.List<byte[]>();
		/// <summary>
		/// Built with the single-argument constructor, so it does not fire until MonitorCommand
		/// calls Change.
		/// </summary>
		readonly System.Threading.Timer monitorTimer = new System.Threading.Timer(ShowMonitorInformation);

		/// <summary>
		/// Latches that keep each threshold report from repeating every poll.
		/// </summary>
		bool maxMemoryReported;
		bool highMemoryReported;

		/// <summary>
		/// TickCount when high use began; 0 means no grace period is running.
		/// </summary>
		long highMemorySince;

		static bool showMessages = false;

		/// <summary>
		/// Must match between CreateCounterCategory and the counter opened in MemSizeReporter.
		/// </summary>
		const String FreedCounterName = "Mem kb freed in last second";

		/// <summary>
		/// Full blocking collection. The first parameter is only a label for the log, and the
		/// second asks for large object heap compaction.
		/// </summary>
		public static void QuoteFile(String currentFilter, bool wrapperList = true)
		{
			traceSource.CopyComponent(TraceEventType.Information, 0, "Collecting garbage on behalf of \"{0}\"{1}.", currentFilter, wrapperList ? " (including LOH)" : string.Empty);

			long start = Environment.TickCount;

			// CompactOnce applies to the next blocking full collection and then reverts by itself.
			if (wrapperList == true)
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

			// Collect, let finalizers run, wait, then collect again, so objects released by
			// finalizers are reclaimed as well.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Thread.Sleep(1000);
			GC.Collect();


			// The elapsed time includes the one-second sleep.
			var end = Environment.TickCount;

			traceSource.CopyComponent(TraceEventType.Information, 0, "Collecting garbage took {0}ms", end - start);
		}

		static void ShowMessage(String message)
		{
			if (showMessages == false)
				return;

			// A local copy keeps an unsubscribe between the null check and the call from causing a
			// null invocation.
			var handler = dataPosition;

			if (handler != null)
				handler(message);
		}

		/// <summary>
		/// Builds help text from the enum's names, each followed by a bar, e.g.
		/// "Batch|Interactive|".
		/// </summary>
		String GetEnumNames(Type enumType)
		{
			var names = Enum.GetNames(enumType);
			var builder = new StringBuilder();

			foreach (var name in names)
			{
				builder.Append(name);
				builder.Append("|");
			}

			return builder.ToString();
		}

		/// <summary>
		/// With the defaults, max and high are Int64.MaxValue and normal is 0, so no threshold
		/// event fires unless the caller supplies levels. Parameters map in order to max, high,
		/// normal, working-set delta and GC delta.
		/// </summary>
		public IconSite(long currentFilter = Int64.MaxValue, long wrapperList = Int64.MaxValue, long previousMessage = 0, long activeVersion = optionsSet, long propStoreMap = IconSite.propStoreMap)
		{
			maxMemory = currentFilter;
			highMemory = wrapperList;
			normalMemory = previousMessage;
			gcMemoryLogDelta = propStoreMap == 0 ? IconSite.propStoreMap : propStoreMap;
			workingSetLogDelta = activeVersion == 0L ? IconSite.optionsSet : activeVersion;

			// Every command below is registered under the group returned here.
			var commands = PRIRORA.UtilsLib.Singleton<StoreProvider>.Instance.EditDockingPane("Garbage", "Garbage collection tests");

			commands.UnregisterNode(new XmlFileTree("Show", "Show garbage collector settings", ShowCommand));
			commands.UnregisterNode(new XmlFileTree("SETLatency", "Sets latency mode", SetLatencyCommand, new OptionsLoader("mode", "Latency mode to use (" + GetEnumNames(typeof(GCLatencyMode)) + ")")));
			commands.UnregisterNode(new XmlFileTree("COllect", "Force garbage collector to run, with arguments.", CollectCommand, new OptionsLoader("generation", "Generation to collect"), new OptionsLoader("mode", "Mode for garbage collection (" + GetEnumNames(typeof(System.GCCollectionMode)) + ")")));
			commands.UnregisterNode(new XmlFileTree("Force", "Force a full GC in the same way the app does.", ForceCommand, new PaneStack("loh", "Compact Large Object Heap")));
			if (ProcessUtil.AddLine == true)
				commands.UnregisterNode(new XmlFileTree("INstall", "Install garbage performance counter", InstallCommand));
			commands.UnregisterNode(new XmlFileTree("GRAB", "Grab some memory", GrabCommand, new OptionsLoader("bytes", "Size in bytes of chunk to grab"), new PaneStack("num", "Number of chunks to grab")));
			commands.UnregisterNode(new XmlFileTree("FREE", "Free some memory", FreeCommand, new PaneStack("num", "Number of chunks to remove")));
			commands.UnregisterNode(new XmlFileTree("MONitor", "Monitor memory uusage: Monitor (start/stop) [milliseconds between checks]", MonitorCommand, new OptionsLoader("state", "start/stop"), new PaneStack("time", "Time in milliseconds between messages. 0 to disable")));
			commands.UnregisterNode(new XmlFileTree("Message", "Toggles showing of GC messages on the status bar", MessageCommand));

			// Started before the reporter thread, so collection tracing begins with construction.
			CollectionSentinel.Start();

			// Baselines are set before the thread starts, so the first poll compares against real
			// values.
			lastLoggedGcMemory = GC.GetTotalMemory(false);
			lastLoggedWorkingSet = Process.GetCurrentProcess().WorkingSet64;

			// As a background thread it does not keep the process alive, and its loop also stops
			// at application shutdown.
			Thread reporterThread = new Thread(MemSizeReporter) {IsBackground = true, Name = "Mem Size Reporter", Priority = ThreadPriority.Highest};
			reporterThread.Start();
			ProjectStream.CheckPartition(reporterThread);
		}

		/// <summary>
		/// Without the loh argument, QuoteFile's default still compacts the large object heap.
		/// </summary>
		void ForceCommand(EmulatorList arguments)
		{
			if (arguments.DeployAddin("loh") == true)
			{
				arguments.SearchDeployment("loh", out var compactLoh);
				QuoteFile("YOU", compactLoh);
			}
			else
				QuoteFile("YOU");
		}

		void MessageCommand()
		{
			showMessages = !showMessages;
			Console.WriteLine("{0} GC messages on status bar.", showMessages ? "Show" : "Don't show");
		}

		/// <summary>
		/// Both a missing and an unknown state print the usage text and change nothing.
		/// </summary>
		void MonitorCommand(EmulatorList arguments)
		{
			if (arguments.DeployAddin("state") == false)
			{
				Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
				return;
			}

			arguments.CloneOptions("state", out var state);

			bool start = state.Equals("start", StringComparison.InvariantCultureIgnoreCase);
			bool stop = state.Equals("stop", StringComparison.InvariantCultureIgnoreCase);

			if (start == false && stop == false)
			{
				Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
				return;
			}

			if (stop == true)
			{
				Console.WriteLine("Monitor stopped");
				// Infinite due time and period disable the timer without disposing it.
				monitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
				return;
			}

			// One second unless a time argument is given.
			var period = 1000;
			if (arguments.DeployAddin("time") == true)
				arguments.SelectDomain("time", out period);

			// A due time of 0 fires at once; a period of 0 fires only that single time.
			monitorTimer.Change(0, period);

			Console.WriteLine("Monitor started. Checking every {0} milliseconds", period);
		}

		/// <summary>
		/// Runs on a thread-pool thread. Errors are logged and rethrown only when
		/// ProcessUtil.AddEmulator is set.
		/// </summary>
		static void ShowMonitorInformation(object state)
		{
			try
			{
				ProjectStream.CloneOptions("ShowMonitorInformation");

				Console.WriteLine("Memory used {0}", ComponentEventArgs.RemoveImage(GC.GetTotalMemory(false)));
			}
			catch (Exception e)
			{
				traceSource.CopyComponent(TraceEventType.Error, 0, "ShowMonitorInformation failed with {0}", e);

				// Only throw if configured to do so (Useful for debugging occasionally).
				if (ProcessUtil.AddEmulator)
					throw;
			}
			finally
			{
				// Sits in finally, so it pairs with the CloneOptions call even when an exception
				// occurs.
				ProjectStream.CopyComponent();
			}
		}

		void OnMaxMemoryExceeded()
		{
			var handler = logHandle;

			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		void OnHighMemory()
		{
			var handler = containerHeader;

			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		void OnNormalMemory()
		{
			var handler = log;

			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// The total is computed as Int64, so 1,000,000,000 bytes × 3 chunks prints 3 billion
		/// instead of overflowing.
		/// </summary>
		void GrabCommand(EmulatorList arguments)
		{
			if (arguments.DeployAddin("bytes") == true)
			{
				arguments.SelectDomain("bytes", out var chunkSize);
				var chunkCount = 1;
				if (arguments.DeployAddin("num") == true)
					arguments.SelectDomain("num", out chunkCount);

				Console.WriteLine("Grabbing {0} chunks of {1}, total {2}", chunkCount, ComponentEventArgs.RemoveImage((Int64) chunkSize), ComponentEventArgs.RemoveImage((Int64) chunkSize * chunkCount));

				for (var index = 0; index < chunkCount; ++index)
				{
					// Each chunk is a separate array; any chunk of 85,000 bytes or more lands on
					// the large object heap.
					var chunk = new Byte[chunkSize];
					grabbedChunks.Add(chunk);
				}
			}
			else
				Console.WriteLine("You must specify the number of bytes to grab");
		}

		/// <summary>
		/// Frees every chunk unless num is given; a larger num is clamped to the count held.
		/// </summary>
		void FreeCommand(EmulatorList arguments)
		{
			var chunkCount = grabbedChunks.Count;
			if (arguments.DeployAddin("num") == true)
			{
				arguments.SelectDomain("num", out chunkCount);

				if (chunkCount > grabbedChunks.Count)
					chunkCount = grabbedChunks.Count;
			}

			Console.WriteLine("Freeing {0} chunks...", chunkCount);

			// This is a long sum, so chunks freed adding up to more than 2 GB are counted correctly.
			var freedBytes = 0L;
			// Removes the first chunkCount entries, the oldest ones, walking downward so each
			// removal leaves lower indices in place. With 5 chunks and num 2, indexes 1 then 0 go.
			// A negative num removes nothing.
			for (var index = chunkCount - 1; index >= 0; --index)
			{
				freedBytes += grabbedChunks[index].Length;
				grabbedChunks.RemoveAt(index);
			}

			Console.WriteLine("Freed {0} in total. Now {1} chunks left.", ComponentEventArgs.RemoveImage((Int64) freedBytes), grabbedChunks.Count);
		}

		/// <summary>
		/// The category is deleted and created again so its counter definition is replaced. A
		/// restart is needed because the reporter opens the counter only when its thread starts.
		/// </summary>
		void InstallCommand()
		{
			if (ProcessUtil.AddLine == true)
			{
				if (PerformanceCounterCategory.Exists("PRIRORA Garbage") == true)
				{
					Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");

					System.Diagnostics.PerformanceCounterCategory.Delete("PRIRORA Garbage");

					Console.WriteLine("Removed.");
				}

				Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");
				if (PerformanceCounterCategory.Exists("PRIRORA Garbage") == false)
					CreateCounterCategory();

				Console.WriteLine("Installed. You must restart this application to enable monitoring.");
				Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
			}
		}

		/// <summary>
		/// Generation and mode are passed straight to GC.Collect.
		/// </summary>
		void CollectCommand(EmulatorList arguments)
		{
			arguments.SelectDomain("generation", out var generation);
			arguments.CopyComponent("mode", out GCCollectionMode mode);
			GC.Collect(generation, mode);
		}

		void MemSizeReporter()
		{
			ProjectStream.CheckPartition();

			// Stays null when counters are off or the category is absent; the loop then skips
			// publishing.
			PerformanceCounter performanceCounter = null;

			if (ProcessUtil.AddLine == true)
			{
				try
				{
					// One instance per AppDomain friendly name, writable so RawValue can be set.
					if (PerformanceCounterCategory.Exists("PRIRORA Garbage") == true)
						performanceCounter = new PerformanceCounter("PRIRORA Garbage", FreedCounterName, AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
				}
				catch (Exception ex)
				{
					// A failure here only loses the counter; monitoring still runs.
					traceSource.CopyComponent(TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", ex);
				}
			}

			try
			{
				// Total memory when last checked.
				var lastTotal = GC.GetTotalMemory(false);
				// Sum of drops in GC memory since the counter was last published.
				var freedSinceReport = 0L;

				// Timestamps at the same time.
				var lastTimestamp = Stopwatch.GetTimestamp();
				// Refreshed at most once a second further down, and reused between refreshes.
				var workingSet = Process.GetCurrentProcess().WorkingSet64;
				var lastWorkingSetTick = Environment.TickCount;

				while (ConnectionLayout.ApplicationIsShuttingDown == false)
				{
					// Polls about every millisecond until the application starts shutting down.
					Thread.Sleep(1);

					var total = GC.GetTotalMemory(false);

					// Collects text such as "[0:2][1:1]" for generations whose counts rose since
					// the last poll.
					var collections = string.Empty;

					for (var generation = 0; generation <= GC.MaxGeneration; ++generation)
					{
						var count = GC.CollectionCount(generation);

						if (count > IconSite.lastCollectionCounts[generation])
							collections += "[" + generation + ":" + (count - IconSite.lastCollectionCounts[generation]) + "]";

						IconSite.lastCollectionCounts[generation] = count;
					}

					// Only drops count as freed, so memory freed and reallocated within one poll
					// goes uncounted.
					if (total < lastTotal)
					{
						if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose) == true)
							traceSource.CopyComponent(TraceEventType.Verbose, 0, "Freed up {0} {1}", ComponentEventArgs.RemoveImage(lastTotal - total), collections);

						freedSinceReport += lastTotal - total;
					}

					lastTotal = total;

					if (performanceCounter != null)
					{
						var now = Stopwatch.GetTimestamp();

						// Publishes once the converted timestamp difference exceeds 1000, then
						// restarts the window.
						if (OptionsOptions.RemoveImage(now - lastTimestamp) > 1000f)
						{
							// Bytes become kilobytes: 3,145,728 freed bytes publish as 3072.
							performanceCounter.RawValue = freedSinceReport / previousMessage;
							lastTimestamp = now;
							freedSinceReport = 0;
						}
					}

					if (lastWorkingSetTick < Environment.TickCount - 1000)
					{
						workingSet = Process.GetCurrentProcess().WorkingSet64;
						lastWorkingSetTick = Environment.TickCount;
					}

					// With a 100 MB GC delta and a 200 MB baseline, GC memory logs above 300 MB or
					// below 100 MB; the working set uses its own delta the same way.
					if (total > lastLoggedGcMemory + this.gcMemoryLogDelta || total < lastLoggedGcMemory - this.gcMemoryLogDelta || workingSet > lastLoggedWorkingSet + this.workingSetLogDelta || workingSet < lastLoggedWorkingSet - this.workingSetLogDelta)
					{
						traceSource.CopyComponent(TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}", ComponentEventArgs.RemoveImage(GC.GetTotalMemory(false)), ComponentEventArgs.RemoveImage(workingSet));

						// So we don't flood the log
						lastLoggedGcMemory = total;
						lastLoggedWorkingSet = workingSet;
					}

					// Either measure alone counts as high.
					if (total > highMemory || workingSet > highMemory)
					{
						if (highMemoryReported == false)
						{
							traceSource.CopyComponent(TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.", ComponentEventArgs.RemoveImage(total), ComponentEventArgs.RemoveImage(workingSet), ComponentEventArgs.RemoveImage(highMemory));

							// So we don't flood the log
							highMemoryReported = true;

							// record when that occurred so we can decide if beyond the grace period
							highMemorySince = Environment.TickCount;

							OnHighMemory();
						}
					}

					if (total > maxMemory || workingSet > maxMemory)
					{
						// The max report waits 30s after the high-memory report. If high was never
						// reached, the grace period starts when the maximum is first exceeded.
						if (highMemorySince == 0)
							highMemorySince = Environment.TickCount;
						// The unchecked uint difference stays correct across a TickCount wrap.
						// Started at 10,000 and now 45,000 gives 35,000, which is past 30,000, so
						// the report fires.
						if (maxMemoryReported == false && unchecked((uint) (Environment.TickCount - (int) highMemorySince)) > GracePeriodMs	)
						{
							traceSource.CopyComponent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.", ComponentEventArgs.RemoveImage(total), ComponentEventArgs.RemoveImage(workingSet), ComponentEventArgs.RemoveImage(maxMemory));

							// So we don't flood the log
							maxMemoryReported = true;

							OnMaxMemoryExceeded();
						}
					}
					else if (highMemoryReported == false)
						highMemorySince = 0;

					// Needs both measures below normal and a prior high report. Clearing the latch
					// lets a later rise report again; maxMemoryReported is never cleared, so the
					// max report happens once per instance.
					if (total < normalMemory && workingSet < normalMemory && highMemoryReported == true)
					{
						traceSource.CopyComponent(TraceEventType.Information, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}", ComponentEventArgs.RemoveImage(total), ComponentEventArgs.RemoveImage(workingSet), ComponentEventArgs.RemoveImage(normalMemory));

						// So we don't flood the log
						highMemoryReported = false;

						// we're back to normal
						highMemorySince = 0;

						OnNormalMemory();
					}
				}
			}
			catch (Exception e)
			{
				// Any exception ends the thread, and monitoring stops for the life of the
				// instance.
				traceSource.CopyComponent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", e);
			}
		}

		void ShowCommand()
		{
			Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", ComponentEventArgs.RemoveImage(maxMemory), ComponentEventArgs.RemoveImage(highMemory), ComponentEventArgs.RemoveImage(normalMemory));
			Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
			Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
			Console.WriteLine("Garbage collections runs: ");
			for (var generation = 0; generation <= GC.MaxGeneration; ++generation)
				Console.Write("{0}:{1} ", generation, GC.CollectionCount(generation));

			Console.WriteLine("Memory used according to garbage collector {0}", ComponentEventArgs.RemoveImage(GC.GetTotalMemory(false)));
			Console.WriteLine("Total physical memory used {0}", ComponentEventArgs.RemoveImage(Process.GetCurrentProcess().WorkingSet64));
			Console.WriteLine("Maximum physical memory used {0}", ComponentEventArgs.RemoveImage(Process.GetCurrentProcess().PeakWorkingSet64));
			Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
		}

		/// <summary>
		/// The mode is parsed from the argument and assigned as is; the printout reads the setting
		/// back.
		/// </summary>
		void SetLatencyCommand(EmulatorList arguments)
		{
			arguments.CopyComponent("mode", out GCLatencyMode latencyMode);
			GCSettings.LatencyMode = latencyMode;
			Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
		}

		/// <summary>
		/// MultiInstance lets each AppDomain publish under its own instance name; NumberOfItems32
		/// holds the raw value the reporter writes.
		/// </summary>
		void CreateCounterCategory()
		{
			if (ProcessUtil.AddLine == true)
			{
				var counters = new CounterCreationDataCollection();

				CounterCreationData freedCounter = new CounterCreationData
				{
					CounterType = PerformanceCounterType.NumberOfItems32,
					CounterName = FreedCounterName
				};
				counters.Add(freedCounter);

				PerformanceCounterCategory.Create("PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, counters);
			}
		}
	}
}

/*
 * Watches process memory and garbage collections and adds "Garbage" console commands to inspect
 * and exercise the collector. The constructor stores the memory limits, registers the commands
 * with the shared Interp, starts a chain of CollectionWatcher objects whose finalizers notice
 * collections, hooks shutdown, records the starting GC heap and working set, and then starts a
 * background thread running ReportMemorySize. That loop wakes every ten seconds, or at once when
 * shutdown signals shutdownEvent. It traces large changes in memory use and raises the static
 * HighMemoryUse, MaximumMemoryUseExceeded and ReturnedToNormalMemoryUse events. The events, the
 * shutdown event and the collection counts are static, so every instance shares them.
 */
using System;
using System.Runtime;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Carries the text of one garbage collection message to GarbageTestMessageCallback
    /// subscribers; SendGcMessage is where these are created.
    /// </summary>
    public class GarbageTestEventArgs : EventArgs
    {
        private readonly string message;

        public GarbageTestEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get
            {
                return message;
            }
        }
    }

    /// <summary>
    /// Each instance owns its limits, its grabbed chunks, its monitor timer and its own reporter
    /// thread, but all instances raise the same static events.
    /// </summary>
    public class GarbageTest
    {
        /// <summary>
        /// One Giga byte of data.
        /// </summary>
        public const long OneGigabyte = 1024L * 1024L * 1024L;

        /// <summary>
        /// One Mega byte of data.
        /// </summary>
        public const long OneMegabyte = 1024L * 1024L;

        /// <summary>
        /// One Kilo byte of data.
        /// </summary>
        public const long OneKilobyte = 1024L;

        /// <summary>
        /// Milliseconds, measured as a difference of Environment.TickCount values, that usage must
        /// stay above the maximum before MaximumMemoryUseExceeded is raised.
        /// </summary>
        private const long MaximumMemoryGracePeriod = 30000L;

        /// <summary>
        /// The change in GC heap size that triggers a message.
        /// </summary>
        public const long DefaultGcMemoryTraceDelta = 100 * OneMegabyte;

        /// <summary>
        /// The change in physical memory that triggers a message.
        /// </summary>
        public const long DefaultPhysicalMemoryTraceDelta = 25 * OneMegabyte;

        /// <summary>
        /// Baselines for the trace-delta test in ReportMemorySize; they change only when a memory
        /// report is actually traced, so small drifts add up until one crosses the delta.
        /// </summary>
        private long lastReportedGcMemory;
        private long lastReportedPhysicalMemory;
        /// <summary>
        /// All three limits are in bytes and are compared against both the GC heap and the working
        /// set. With the constructor defaults the high and maximum tests never pass, and because
        /// usage is never below zero, the return-to-normal test never passes either.
        /// </summary>
        private readonly long maximumMemoryLimit;
        private readonly long highMemoryLimit;
        private readonly long normalMemoryLimit;
        /// <summary>
        /// Never zero: the constructor replaces a zero argument with the matching default.
        /// </summary>
        private readonly long gcMemoryDelta;
        private readonly long physicalMemoryDelta;
        /// <summary>
        /// Holding the arrays here keeps them reachable, so the collector cannot reclaim the memory
        /// grabbed by the GRAB command until FREE removes them.
        /// </summary>
        private readonly List<byte[]> grabbedChunks = new List<byte[]>();
        /// <summary>
        /// The single-argument Timer constructor leaves due time and period infinite, so the
        /// callback does not run until Monitor calls Change.
        /// </summary>
        private readonly Timer monitorTimer = new Timer(ShowMonitorInformation);
        public static event EventHandler<GarbageTestEventArgs> GarbageTestMessageCallback;

        /// <summary>
        /// Callback if memory use is above maximum for a long time
        /// </summary>
        public static event EventHandler MaximumMemoryUseExceeded;

        /// <summary>
        /// Callback if memory use is above high.
        /// </summary>
        public static event EventHandler HighMemoryUse;

        /// <summary>
        /// Callback if memory use drops below normal after having been high. 
        /// </summary>
        public static event EventHandler ReturnedToNormalMemoryUse;

        /// <summary>
        /// Shared by the instance methods and the CollectionWatcher finalizer; Verbose messages
        /// only appear if the switch is lowered below Information.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GarbageTest", SourceLevels.Information);
        /// <summary>
        /// Hysteresis state for ReportMemorySize. highMemoryStartTime holds an
        /// Environment.TickCount value, and zero means that no grace period is running.
        /// </summary>
        private bool maximumExceededReported;
        private bool highMemoryReported;
        private long highMemoryStartTime;
        /// <summary>
        /// Per-generation collection counts as last seen by ReportMemorySize. CollectionWatcher
        /// keeps a separate array, so each one measures its own deltas.
        /// </summary>
        private static readonly int[] collectionCounts = new int[GC.MaxGeneration + 1];
        /// <summary>
        /// Signalled by BeginShutDown; being auto-reset, it releases a single WaitOne in
        /// ReportMemorySize.
        /// </summary>
        private static readonly AutoResetEvent shutdownEvent = new AutoResetEvent(false);

        /// <summary>
        /// Whether garbage collection messages are passed on to GarbageTestMessageCallback.
        /// </summary>
        private static bool showGcMessages;

        /// <summary>
        /// Creates an instance of this class. It will immediately start monitoring memory use and
        /// trigger a MaximumMemoryUseExceeded event if memory use is too high and a HighMemoryUse if it
        /// is moderately high.
        /// </summary>
		public GarbageTest(long maximumMemoryUse = Int64.MaxValue,
                           long highMemoryUse = Int64.MaxValue,
                           long normalMemoryUse = 0,
                           long physicalMemoryTraceDelta = DefaultPhysicalMemoryTraceDelta,
                           long gcMemoryTraceDelta = DefaultGcMemoryTraceDelta)
        {

            maximumMemoryLimit = maximumMemoryUse;
            highMemoryLimit = highMemoryUse;
            normalMemoryLimit = normalMemoryUse;
            // A zero delta would make every pass count as a change, so zero falls back to the
            // default instead.
            gcMemoryDelta = gcMemoryTraceDelta == 0 ? DefaultGcMemoryTraceDelta : gcMemoryTraceDelta;
            physicalMemoryDelta = physicalMemoryTraceDelta == 0 ? DefaultPhysicalMemoryTraceDelta : physicalMemoryTraceDelta;

            CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel("Garbage", "Garbage collection tests");
            cmdLevel.AddCmd(new Cmd("Show", "Show garbage collector settings", ShowSettings));
            // The help text lists the enum's names, each followed by "|", produced by
            // ValueSetList.
            cmdLevel.AddCmd(new Cmd("SETLatency", "Sets latency mode", SetLatencyMode,
                new MandatoryArgument("mode", "Latency mode to use (" + ValueSetList(typeof(GCLatencyMode)) + ")")));
            cmdLevel.AddCmd(
                new Cmd("COllect", "Force garbage collector to run, with arguments.", Collect,
                new MandatoryArgument("generation", "Generation to collect"),
                new MandatoryArgument("mode", "Mode for garbage collection (" + ValueSetList(typeof(GCCollectionMode)) + ")")));
            cmdLevel.AddCmd(
                new Cmd("Force", "Force a full GC in the same way the app does.", ForceGc,
                new OptionalArgument("loh", "Compact Large Object Heap")));
            cmdLevel.AddCmd(new Cmd("GRAB", "Grab some memory", GrabMemory,
                new MandatoryArgument("bytes", "Size in bytes of chunk to grab"),
                new OptionalArgument("num", "Number of chunks to grab")));
            cmdLevel.AddCmd(new Cmd("FREE", "Free some memory", FreeMemory,
                new OptionalArgument("num", "Number of chunks to remove")));
            cmdLevel.AddCmd(new Cmd("MONitor", "Monitor memory usage: Monitor (start/stop) [milliseconds between checks]", Monitor,
                new MandatoryArgument("state", "start/stop"),
                new OptionalArgument("time", "Time in milliseconds between messages. 0 to disable")));
            cmdLevel.AddCmd(new Cmd("Message", "Toggles showing of GC messages on the status bar", ToggleGcMessages
                ));

            // Creates the first watcher without keeping a reference, so it is garbage right away
            // and its finalizer reports the next collection.
            CollectionWatcher.Start();

            LifetimeManagement.OnBeginShutDown += BeginShutDown;
            // Starting baselines, so the first pass of the reporter compares against memory use at
            // construction.
            lastReportedGcMemory = GC.GetTotalMemory(false);
            lastReportedPhysicalMemory = Process.GetCurrentProcess().WorkingSet64;

            // Set this as a background thread
            Thread memorySizeReporter = new Thread(ReportMemorySize) { IsBackground = true, Name = "Memory Size Reporter", Priority = ThreadPriority.Highest };
            // Registered with ThreadManager before Start, so the thread is known before it runs
            // any code.
            ThreadManager.Add(memorySizeReporter);
            memorySizeReporter.Start();
        }

        /// <summary>
        /// Passes a garbage collection message to GarbageTestMessageCallback subscribers
        /// if showing of GC messages is enabled.
        /// </summary>
        /// <param name="message"></param>
        private static void SendGcMessage(string message)
        {
            // Messages are dropped unless the Message command has switched them on; the flag is
            // static and covers all instances.
            if (!showGcMessages)
                return;

            // The sender is null because this is a static method with no instance.
            GarbageTestMessageCallback?.Invoke(null, new GarbageTestEventArgs(message));
        }


        /// <summary>
        /// Performs a full blocking collection and waits for finalizers. After a one-second pause
        /// it collects again, so objects released by those finalizers are also reclaimed, and it
        /// traces the total time taken.
        /// </summary>
        static public void ForceGc2(string forcedBy, bool compactLargeObjectHeap = true)
        {
       		trace.TraceEvent(TraceEventType.Information, 0, "Collecting garbage on behalf of \"{0}\"{1}.", forcedBy, compactLargeObjectHeap ? " (including LOH)" : "");

        	int startTime = Environment.TickCount;
			// CompactOnce is a one-shot setting that the runtime resets to Default after the next
			// blocking full collection, so only the collection below compacts the Large Object
			// Heap.
			if (compactLargeObjectHeap)
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

        	GC.Collect();
        	GC.WaitForPendingFinalizers();

			// Some IDisposables that are rooted with fluff (like a DataSet) are kept alive because of
			// delayed finalization. This makes some memory that won't be found by a GC.Collect run, but
			// will by a second run, which is not normally done.

			/* Cure for some stale memory left behind by delayed finalization */
            Thread.Sleep(1000);
			GC.Collect();

			// The elapsed time covers both collections, the wait for finalizers and the one-second
			// sleep, so it is always at least about 1000ms.
			int endTime = Environment.TickCount;
			trace.TraceEvent(TraceEventType.Information, 0, "Collecting garbage took {0}ms", endTime - startTime);
        }

        /// <summary>
        /// Joins the enum's names, each followed by "|"; for example, an enum with names A and B
        /// gives "A|B|", trailing separator included.
        /// </summary>
        private string ValueSetList(Type enumType)
        {
            string[] names = Enum.GetNames(enumType);
            var sb = new System.Text.StringBuilder();
            foreach (string name in names)
            {
                sb.Append(name);
                sb.Append("|");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wakes ReportMemorySize immediately; WaitOne then returns true, which forces one final
        /// memory report before the loop checks the shutdown flag.
        /// </summary>
        void BeginShutDown(object sender, EventArgs e)
        {
            shutdownEvent.Set();
        }

        /// <summary>
        /// With a "loh" argument its parsed value decides compaction; without one, ForceGc2's
        /// default of true compacts the Large Object Heap. Either way "YOU" is the name traced as
        /// the requester.
        /// </summary>
        void ForceGc(UserArgumentValues arguments)
        {
            bool compactLOH;
            if (arguments.ArgumentIsPresent("loh"))
            {
                arguments.GetBoolValueForArgument("loh", out compactLOH);
                ForceGc2("YOU", compactLOH);
                return;
            }
            ForceGc2("YOU");
        }


        void ToggleGcMessages()
        {
            showGcMessages = !showGcMessages;
            Console.WriteLine("{0} GC messages on status bar.", showGcMessages ? "Show" : "Don't show");
        }

		/// <summary>
		/// An object whose finalizer detects garbage collections and creates
		/// a new instance to detect the next one.
		/// </summary>
		class CollectionWatcher
		{
			/// <summary>
			/// The finalizer thread is only named on the first finalizer call.
			/// </summary>
			static bool finalizerThreadNamed;
            private static readonly int[] collectionCounts = new int[GC.MaxGeneration + 1];

			/// <summary>
			/// Runs on the finalizer thread after a collection has found this object unreachable.
			/// During shutdown or domain unload it returns without creating a successor, which ends
			/// the chain. Otherwise it creates a successor first, so the next collection is
			/// detected too, and then finds the highest generation whose count grew.
			/// </summary>
			~CollectionWatcher()
			{
				if (Environment.HasShutdownStarted)
					return;
				if (AppDomain.CurrentDomain.IsFinalizingForUnload())
					return;
				if (!finalizerThreadNamed)
				{
					ThreadManager.AddAndSetDebugName("Finalizer");
					finalizerThreadNamed = true;
				}
				var _ = new CollectionWatcher();
				int generation = -1;
				// A collection of one generation also counts as a collection of every younger
				// generation. The loop keeps the last generation that grew: counts going from
				// [10,4,1] to [11,5,1] give 1, while [12,6,2] gives 2.
				for (int i = 0; i <= GC.MaxGeneration; ++i)
				{
					int newCount = GC.CollectionCount(i);
					if (newCount > collectionCounts[i])
						generation = i;
					collectionCounts[i] = newCount;
				}
				// Generation 0 and 1 collections are only traced; -1 means no count changed since
				// the previous finalizer ran.
				if (generation == 0 || generation == 1)
				{
					GarbageTest.trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
					return;
				}
				else if (generation == -1)
				{
					GarbageTest.trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
					return;
				}
				// Only collections of generation 2 or higher reach SendGcMessage.
				GarbageTest.trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
				GarbageTest.SendGcMessage(string.Format("{0} collected generation {1}", ProcessUtil.ExecutableName, generation));
			}
			/// <summary>
			/// Creates the unreferenced instance that starts the chain; calling it more than once
			/// would run parallel chains that share the static count array.
			/// </summary>
			public static void Start()
			{
				new CollectionWatcher();
			}
		}

        /// <summary>
        /// "start" and "stop" match in any case. Stop sets both timer times to Infinite. Start uses
        /// a due time of 0, so the first line prints at once, and repeats every "time"
        /// milliseconds, 1000 by default. A time of 0 makes the Timer fire once with no repeats.
        /// </summary>
        private void Monitor(UserArgumentValues arguments)
        {
            if (!arguments.ArgumentIsPresent("state"))
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            arguments.GetValueForArgument("state", out string state);
            bool isStart = state.Equals("start", StringComparison.OrdinalIgnoreCase);
            bool isStop = state.Equals("stop", StringComparison.OrdinalIgnoreCase);
            if (!isStart && !isStop)
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }

            if (isStop)
            {
                Console.WriteLine("Monitor stopped");
                monitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }

            int time = 1000;
            if (arguments.ArgumentIsPresent("time"))
                arguments.GetInt32ValueForArgument("time", out time);
            monitorTimer.Change(0, time);
            Console.WriteLine("Monitor started. Checking every {0} milliseconds", time);
        }

        /// <summary>
        /// Runs on a thread-pool thread and names it only while it works. An exception is traced
        /// and rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set; otherwise
        /// it ends here.
        /// </summary>
        private static void ShowMonitorInformation(object _)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ShowMonitorInformation");
                Console.WriteLine("Memory used {0}", GC.GetTotalMemory(false).ToPrefixedBytes());
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ShowMonitorInformation failed with {0}", e);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Notifies MaximumMemoryUseExceeded subscribers if any.
        ///</summary>
        private void OnMaximumMemoryUseExceeded()
        {
            // The events are static, but the sender passed is the instance whose reporter thread
            // detected the condition.
            MaximumMemoryUseExceeded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies HighMemoryUse subscribers if any.
        ///</summary>
        private void OnHighMemoryUse()
        {
            HighMemoryUse?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies ReturnedToNormalMemoryUse subscribers if any.
        ///</summary>
        private void OnReturnedToNormalMemoryUse()
        {
            ReturnedToNormalMemoryUse?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Allocates "num" arrays of "bytes" each, one by default, and keeps them all in
        /// grabbedChunks. The total is multiplied as long, so 1,000,000,000 bytes times 3 prints
        /// 3,000,000,000 instead of wrapping as int.
        /// </summary>
        private void GrabMemory(UserArgumentValues arguments)
        {
            if (arguments.ArgumentIsPresent("bytes"))
            {
                arguments.GetInt32ValueForArgument("bytes", out int bytes);
                int num = 1;
                if (arguments.ArgumentIsPresent("num"))
                    arguments.GetInt32ValueForArgument("num", out num);

                Console.WriteLine("Grabbing {0} chunks of {1}, total {2}",
                    num,
                    ((long)bytes).ToPrefixedBytes(),
                    ((long)bytes * num).ToPrefixedBytes());
                for (int i = 0; i < num; ++i)
                {
                    byte[] buffer = new byte[bytes];
                    grabbedChunks.Add(buffer);
                }
            }
            else
            {
                Console.WriteLine("You must specify the number of bytes to grab");
            }
        }

        /// <summary>
        /// Frees every chunk by default; a requested count is capped at the number held. The loop
        /// removes indexes num-1 down to 0, so the oldest chunks go first. For example, with five
        /// chunks and num 2 it removes index 1 and then index 0, leaving the last three. Walking
        /// backwards keeps the remaining indexes valid while RemoveAt shifts the list.
        /// </summary>
        private void FreeMemory(UserArgumentValues arguments)
        {
            int num = grabbedChunks.Count;
            if (arguments.ArgumentIsPresent("num"))
            {
                arguments.GetInt32ValueForArgument("num", out num);
                if (num > grabbedChunks.Count)
                    num = grabbedChunks.Count;
            }

            Console.WriteLine("Freeing {0} chunks...", num);
            long total = 0;
            for (int i = num - 1; i >= 0; --i)
            {
                total += grabbedChunks[i].Length;
                grabbedChunks.RemoveAt(i);
            }

            Console.WriteLine("Freed {0} in total. Now {1} chunks left.", total.ToPrefixedBytes(), grabbedChunks.Count);
        }


        /// <summary>
        /// Passes the parsed generation and mode straight to GC.Collect with no range check of its
        /// own.
        /// </summary>
        private void Collect(UserArgumentValues arguments)
        {
            arguments.GetInt32ValueForArgument("generation", out int generation);
            arguments.GetEnumValueForArgument("mode", out GCCollectionMode mode);
            GC.Collect(generation, mode);
        }

        /// <summary>
        /// Body of the reporter thread. Each pass waits up to 10 seconds, samples the GC heap, the
        /// collection counts and the working set, traces changes, and updates the high, maximum and
        /// normal state. An exception ends the thread for good after it is traced.
        /// </summary>
        private void ReportMemorySize()
        {
            ThreadManager.Add((string)null);

            try
            {
                long memoryUsage = GC.GetTotalMemory(false);
                while(!LifetimeManagement.ApplicationIsShuttingDown)
                {
                    bool shuttingDown = shutdownEvent.WaitOne(10000);

  	                // gcTrace lists each generation whose count grew, with the number of new
  	                // collections; counts going from [10,4,1] to [13,5,1] give "[0:3][1:1]".
  	                long currentUsage = GC.GetTotalMemory(false);
					string gcTrace = string.Empty;
					for (int i = 0; i <= GC.MaxGeneration; ++i)
					{
						int newCount = GC.CollectionCount(i);
						if (newCount > collectionCounts[i])
							gcTrace += "[" + i.ToString() + ":" + (newCount - collectionCounts[i]).ToString() + "]";
						collectionCounts[i] = newCount;
					}
					// Only a drop since the previous pass is traced, and the level is checked
					// first, so the byte count is only formatted when Verbose output is enabled.
					if (currentUsage < memoryUsage)
					{
						if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
							trace.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", (memoryUsage - currentUsage).ToPrefixedBytes(), gcTrace);
					}
					memoryUsage = currentUsage;

					long physicalUsage;
					// The Process object is disposed each pass, since a new one is fetched every
					// ten seconds.
					using (Process currentProcess = Process.GetCurrentProcess())
						physicalUsage = currentProcess.WorkingSet64;

                    // If memory use changed by at least the trace delta tell about it
                    if ((currentUsage > (lastReportedGcMemory + gcMemoryDelta) || currentUsage < (lastReportedGcMemory - gcMemoryDelta)) ||
                        (physicalUsage > (lastReportedPhysicalMemory + physicalMemoryDelta) || physicalUsage < (lastReportedPhysicalMemory - physicalMemoryDelta)) || shuttingDown)
                    {
                        // Reached when the GC heap moved more than gcMemoryDelta from the last
                        // report (with a 500 MB baseline and the 100 MB default, above 600 MB or
                        // below 400 MB), when the working set moved more than physicalMemoryDelta,
                        // or on shutdown. The printed GC figure is a fresh sample, but
                        // currentUsage becomes the new baseline.
                        trace.TraceEvent(TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}",
                           GC.GetTotalMemory(false).ToPrefixedBytes(),
                           physicalUsage.ToPrefixedBytes());

                        lastReportedGcMemory = currentUsage;
                        lastReportedPhysicalMemory = physicalUsage;
                    }

                    // If memory use is above the high level, trigger a high memory use event once
                    if (currentUsage > highMemoryLimit || physicalUsage > highMemoryLimit)
                    {
                        // Raised once per episode; only the return-to-normal branch clears
                        // highMemoryReported so it can fire again.
                        if (!highMemoryReported)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                               "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.",
                               currentUsage.ToPrefixedBytes(),
                               physicalUsage.ToPrefixedBytes(),
                               highMemoryLimit.ToPrefixedBytes());
                            highMemoryReported = true;
                            // Starts the grace period that the maximum check measures.
                            highMemoryStartTime = Environment.TickCount;

                            OnHighMemoryUse();
                        }
                    }

                    // The grace time is an int TickCount difference read as uint, so it survives
                    // the wrap: starting at 2,147,480,000 and wrapping to -2,147,480,000 gives
                    // 7,296 ms. Because passes are ten seconds apart, an event can come up to
                    // about ten seconds after the 30 second period ends. When usage is under the
                    // maximum and no high report is active, the start time is cleared, so a new
                    // excess restarts the period.
                    if (currentUsage > maximumMemoryLimit || physicalUsage > maximumMemoryLimit)
                    {
                        // Without a high warning the grace period starts when the maximum is first exceeded
                        if (highMemoryStartTime == 0)
                            highMemoryStartTime = Environment.TickCount;
                        // If maximum memory use has been exceeded for a while, tell us about it now
                        if (!maximumExceededReported && unchecked((uint)(Environment.TickCount - (int)highMemoryStartTime)) > MaximumMemoryGracePeriod)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                               "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.",
                               currentUsage.ToPrefixedBytes(),
                               physicalUsage.ToPrefixedBytes(),
                               maximumMemoryLimit.ToPrefixedBytes());
                            maximumExceededReported = true;
                            OnMaximumMemoryUseExceeded();
                        }
                    }
                    else if (!highMemoryReported)
                        highMemoryStartTime = 0;

                    // If memory use dropped below normal after having been high, trigger a returned to normal event
                    if (currentUsage < normalMemoryLimit && physicalUsage < normalMemoryLimit && highMemoryReported)
                    {
                        // Needs both measures below the normal limit and a high episode in
                        // progress. It clears all three state fields, so the high and maximum
                        // events can be raised again later.
                        trace.TraceEvent(TraceEventType.Information, 0,
                           "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}",
                           currentUsage.ToPrefixedBytes(),
                           physicalUsage.ToPrefixedBytes(),
                           normalMemoryLimit.ToPrefixedBytes());
                        highMemoryReported = false;
                        maximumExceededReported = false;
                        highMemoryStartTime = 0;
                        OnReturnedToNormalMemoryUse();
                    }
                }
            }
            catch (Exception e)
            {
                // The thread is not restarted, so memory reporting and the memory events stop
                // after this.
                trace.TraceEvent(TraceEventType.Error, 0, "Memory size reporter thread exits due to {0}", e);
            }
        }

        /// <summary>
        /// With the constructor defaults, the maximum and high limits print as Int64.MaxValue and
        /// the normal limit as zero.
        /// </summary>
        private void ShowSettings()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", 
                maximumMemoryLimit.ToPrefixedBytes(),
                highMemoryLimit.ToPrefixedBytes(),
                normalMemoryLimit.ToPrefixedBytes());
            Console.WriteLine("Garbage collection in server mode: {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode: {0}", GCSettings.LatencyMode);
            Console.Write("Garbage collections runs: ");
            for(int i = 0; i <= GC.MaxGeneration; ++i)
            {
                Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
            }
            Console.WriteLine();
            Console.WriteLine("Memory used according to garbage collector: {0}", GC.GetTotalMemory(false).ToPrefixedBytes());
            Console.WriteLine("Total physical memory used: {0}", Process.GetCurrentProcess().WorkingSet64.ToPrefixedBytes());
            Console.WriteLine("Maximum physical memory used: {0}", Process.GetCurrentProcess().PeakWorkingSet64.ToPrefixedBytes());
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        /// <summary>
        /// The mode is read back after setting it, so the printed value is the one actually in
        /// effect, not just the one requested.
        /// </summary>
        private void SetLatencyMode(UserArgumentValues arguments)
        {
            arguments.GetEnumValueForArgument("mode", out GCLatencyMode latencyMode);
            GCSettings.LatencyMode = latencyMode;
            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }
    }
}

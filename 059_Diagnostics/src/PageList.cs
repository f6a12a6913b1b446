/*
 * Watches this process's memory from a background thread and offers console commands for examining
 * and loading the garbage collector. The constructor stores three byte thresholds (maximum, high,
 * normal), registers the commands, starts a self-renewing finalizable sentinel that reports
 * collections, records baseline sizes and then starts the reporter thread. The reporter polls the
 * GC heap size and the working set, traces frees and large drifts, feeds an optional performance
 * counter, and raises the static high, maximum and back-to-normal events as use crosses the
 * thresholds. GRAB and FREE hold and release byte arrays, which the reporter then sees as heap
 * growth or shrinkage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The events, their backing fields and wrapperSet are static, so every subscriber hears from
    /// every instance. The thresholds, baselines and episode flags are per instance and are read
    /// and written by the reporter thread started in the constructor.
    /// </summary>
    public class PageList
    {
        /// <summary>
        /// Trace source behind every message from the reporter thread, the finalizer sentinel and
        /// the performance counter setup.
        /// </summary>
        private static readonly SeverityTraceSource childFilter = new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);
        /// <summary>
        /// Chunks allocated by the GRAB command. Keeping them in this list keeps them reachable
        /// until FREE removes them.
        /// </summary>
        private readonly List<byte[]> optionsMap = new List<byte[]>();
        /// <summary>
        /// GC heap size at the last information trace. The reporter logs again only after the heap
        /// moves more than sessionCount away from it.
        /// </summary>
        private long urlList;
        /// <summary>
        /// Working set at the last information trace, the baseline for the same 100 MiB drift
        /// check.
        /// </summary>
        private long categoryHeader;
        /// <summary>
        /// 2^30 bytes (1 GiB). Inside the constructor this name is shadowed by the parameter of the
        /// same name.
        /// </summary>
        public const long sessionPosition = 1073741824;
        /// <summary>
        /// 2^20 bytes (1 MiB), shadowed in the constructor by the parameter of the same name.
        /// </summary>
        public const long rootUri = 1048576;
        /// <summary>
        /// 2^10. The reporter divides freed bytes by this to get kilobytes for the performance
        /// counter.
        /// </summary>
        public const long syncObjectCache = 1024;
        /// <summary>
        /// Maximum threshold in bytes. Going over it starts or continues the grace timer for the
        /// maximum event.
        /// </summary>
        private readonly long urlID;
        /// <summary>
        /// High threshold in bytes. Going over it raises lockInstance once per episode.
        /// </summary>
        private readonly long windowCount;
        /// <summary>
        /// Normal level in bytes. Both readings must fall below it to end an episode. Because it
        /// sits below the high threshold, use that dips just under high does not end the episode.
        /// </summary>
        private readonly long uriHeader;
        /// <summary>
        /// Compared against Environment.TickCount minus reasonPosition.
        /// </summary>
        private const long optionsInitialized = 30000;         // Grace period in milliseconds
        /// <summary>
        /// 104,857,600 bytes. This is the drift from the last logged baseline that triggers a new
        /// information trace.
        /// </summary>
        private const int sessionCount = 100 * 1024 * 1024;
        /// <summary>
        /// Counter name used both when creating the category and when the reporter opens the
        /// counter, so the two must stay equal.
        /// </summary>
        private const string filterCache = "Mem kb freed in last second";
        public delegate void IconStream(string message);
        /// <summary>
        /// The CompareExchange loop adds a handler without a lock. It reads the current delegate,
        /// builds a combined one and installs it only if the field still holds what was read. If
        /// another thread changed the field in between, the loop retries with the new value.
        /// Delegates are immutable, so an unused combination is simply discarded.
        /// </summary>
        public static event IconStream rootContainer
        {
            add
            {
                IconStream oldHandler;
                IconStream assumedValue;
                IconStream newHandler;

                do
                {
                    oldHandler = rootContainerHandler;

                    newHandler = (IconStream)Delegate.Combine(oldHandler, value);
                    assumedValue = (IconStream)Interlocked.CompareExchange(ref rootContainerHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
            // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
            // subscribed leaves the field unchanged, so the first CompareExchange succeeds.
            remove
            {
                IconStream oldHandler;
                IconStream assumedValue;
                IconStream newHandler;

                do
                {
                    oldHandler = rootContainerHandler;

                    newHandler = (IconStream)Delegate.Remove(oldHandler, value);
                    assumedValue = (IconStream)Interlocked.CompareExchange(ref rootContainerHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
        }
        /// <summary>
        /// Backing field for rootContainer. It is read only in SelectPartition, after a
        /// gen-2-or-higher collection while wrapperSet is on.
        /// </summary>
        private static IconStream rootContainerHandler;
        /// <summary>
        /// Raised by ReplaceConnection on the reporter thread when the maximum has been exceeded
        /// for longer than the grace period. It uses the same lock-free add and remove loops as
        /// rootContainer.
        /// </summary>
        public static event EventHandler optionsCache
        {
            add
            {
                EventHandler oldHandler;
                EventHandler assumedValue;
                EventHandler newHandler;

                do
                {
                    oldHandler = optionsCacheHandler;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    assumedValue = (EventHandler)Interlocked.CompareExchange(
                            ref optionsCacheHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler assumedValue;
                EventHandler newHandler;

                do
                {
                    oldHandler = optionsCacheHandler;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    assumedValue = (EventHandler)Interlocked.CompareExchange(
                            ref optionsCacheHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
        }
        /// <summary>
        /// Backing field for optionsCache.
        /// </summary>
        private static EventHandler optionsCacheHandler;
        /// <summary>
        /// True once the maximum event has fired in the current episode. It is cleared only when
        /// use falls back below the normal level.
        /// </summary>
        private bool keywordsInstance;
        /// <summary>
        /// Raised by FindEditor on the reporter thread when use first goes over the high threshold
        /// in an episode.
        /// </summary>
        public static event EventHandler lockInstance
        {
            add
            {
                EventHandler oldHandler;
                EventHandler assumedValue;
                EventHandler newHandler;

                do
                {
                    oldHandler = lockInstanceHandler;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    assumedValue = (EventHandler)Interlocked.CompareExchange(
                            ref lockInstanceHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler assumedValue;
                EventHandler newHandler;

                do
                {
                    oldHandler = lockInstanceHandler;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    assumedValue = (EventHandler)Interlocked.CompareExchange(
                            ref lockInstanceHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
        }
        private static EventHandler lockInstanceHandler;
        /// <summary>
        /// Per-generation collection counts last seen by the reporter. The reporter diffs against
        /// them to build strings such as "[0:2][1:1]".
        /// </summary>
        private static readonly int[] nextCategory = new int[GC.MaxGeneration + 1];
        /// <summary>
        /// True while a high-use episode is open, from the high warning until use falls below the
        /// normal level.
        /// </summary>
        private bool categoryInitialized;
        /// <summary>
        /// Environment.TickCount when the current grace timing started. Zero means no timing is
        /// running.
        /// </summary>
        private long reasonPosition;
        /// <summary>
        /// Raised by GenerateDockingPane on the reporter thread when an open episode ends because
        /// both readings fell below the normal level.
        /// </summary>
        public static event EventHandler messageDisposed
        {
            add
            {
                EventHandler oldHandler;
                EventHandler assumedValue;
                EventHandler newHandler;

                do
                {
                    oldHandler = messageDisposedHandler;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    assumedValue = (EventHandler)Interlocked.CompareExchange(
                            ref messageDisposedHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler assumedValue;
                EventHandler newHandler;

                do
                {
                    oldHandler = messageDisposedHandler;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    assumedValue = (EventHandler)Interlocked.CompareExchange(
                            ref messageDisposedHandler, newHandler, oldHandler);

                } while (assumedValue != oldHandler);
            }
        }
        private static EventHandler messageDisposedHandler;
        /// <summary>
        /// Created with only a callback, so it stays dormant until the MONitor command calls
        /// Change.
        /// </summary>
        private readonly Timer childKeywords = new Timer(ProcessFile);
        /// <summary>
        /// Static toggle flipped by the Message command. It decides whether the sentinel forwards
        /// gen-2-or-higher collection messages to rootContainer.
        /// </summary>
        private static bool wrapperSet;

        /// <summary>
        /// The defaults disable the alerts: no long exceeds long.MaxValue, so neither the high nor
        /// the maximum event can fire. No size is below 0, so an episode could never end anyway.
        /// </summary>
        public PageList(long sessionPosition = long.MaxValue, long rootUri = long.MaxValue, long syncObjectCache = 0)
        {
            urlID = sessionPosition;
            windowCount = rootUri;
            uriHeader = syncObjectCache;
            // Every command below is registered under the "Garbage" group returned here. The
            // handler delegates bind to this instance.
            DatabaseProvider commands = Singleton<ResourceList>.Instance.ViewConnection("Garbage", "Garbage collection tests");
            commands.ChangeAssembly(new ProjectHelper("Show", "Show garbage collector settings", BuildEmulator));
            commands.ChangeAssembly(new ProjectHelper("SETLatency", "Sets latency mode", InsertConnection, new TreeNodeList("mode", "Latency mode to use (" + FreeServer(typeof(GCLatencyMode)) + ")")));
            commands.ChangeAssembly(new ProjectHelper("COllect", "Force garbage collector to run", SelectFile, new TreeNodeList("generation", "Generation to collect"), new TreeNodeList("mode", "Mode for garbage collection (" + FreeServer(typeof(GCCollectionMode)) + ")")));

            // The install command is offered only when ProcessUtil.UncheckDatabase is true, the
            // same flag ExitDisk, SplitActivator and ProcessDrive check.
            if (ProcessUtil.UncheckDatabase)
            {
                commands.ChangeAssembly(new ProjectHelper("INstall", "Install garbage performance counter", ExitDisk));
            }

            commands.ChangeAssembly(new ProjectHelper("GRAB", "Grab some memory", EditFile, new TreeNodeList("bytes", "Size in bytes of chunk to grab"), new TextFileInvoker("num", "Number of chunks to grab")));
            commands.ChangeAssembly(new ProjectHelper("FREE", "Free some memory", JoinBookmark, new TextFileInvoker("num", "Number of chunks to remove")));
            commands.ChangeAssembly(new ProjectHelper("MONitor", "Monitor memory uusage: Monitor (start/stop) [milliseconds between checks]", UncheckDatabase, new TreeNodeList("state", "start/stop"), new TextFileInvoker("time", "Time in milliseconds between messages. 0 to disable")));
            commands.ChangeAssembly(new ProjectHelper("Message", "Toggles showing of GC messages on the status bar", UnregisterImage));
            // Creates the first sentinel object. Each time it is finalized it creates its
            // successor, so collections keep being reported.
            DatabaseAttribute.PublishDirectory();

            // Baselines for the drift check, taken before the reporter starts so its first
            // iteration compares against them.
            urlList = GC.GetTotalMemory(false);
            categoryHeader = Process.GetCurrentProcess().WorkingSet64;

            Thread reporter;
            // As a background thread it does not keep the process alive. It otherwise loops until
            // ServerList reports shutdown or an exception ends it.
            reporter = new Thread(SplitActivator)
            {
                IsBackground = true,
                Name = "Mem Size Reporter",
                Priority = ThreadPriority.Highest
            };

            reporter.Start();

            DatabaseFactory.DetachPane(reporter);
        }

        /// <summary>
        /// The first collection queues finalizers for unreachable objects, and the wait lets them
        /// run. The second collection then reclaims the objects those finalizers released.
        /// </summary>
        public static void RemoveCondition()
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Collecting garbage.");
            GC.Collect();
            GC.WaitForPendingFinalizers();

            GC.Collect();
        }

        /// <summary>
        /// Called from the sentinel's finalizer thread. The handler is copied to a local first, so
        /// an unsubscribe between the null check and the call cannot cause a null invocation.
        /// </summary>
        static void SelectPartition(string sessionPosition)
        {
            if (!wrapperSet)
                return;
            IconStream handler;
            handler = rootContainerHandler;
            if (handler != null)
                handler(sessionPosition);
        }

        /// <summary>
        /// Collection sentinel: an object nobody references, whose finalizer runs after a
        /// collection finds it. The finalizer then creates a new unreferenced instance for the next
        /// collection.
        /// </summary>
        class DatabaseAttribute
        {
            public DatabaseAttribute()
            {
            }

            /// <summary>
            /// Counts per generation seen at the previous finalization. This array belongs to the
            /// sentinel and is separate from the reporter's nextCategory.
            /// </summary>
            private static readonly int[] sessionPosition = new int[GC.MaxGeneration + 1];
            ~DatabaseAttribute()
            {
                // During shutdown or AppDomain unload the sentinel must not create a successor.
                // Otherwise finalization would keep producing new objects to finalize.
                if (Environment.HasShutdownStarted)
                    return;

                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                    return;

                new DatabaseAttribute();

                // The loop runs upward and overwrites on each increase, so this ends as the
                // highest generation whose count grew. For example, counts [10,4,1] becoming
                // [11,5,1] give 1. It stays -1 if no count changed.
                int subNodePosition = -1;
                for (int i = 0; i <= GC.MaxGeneration; i++)
                {
                    int currentFolderContent = GC.CollectionCount(i);
                    if (currentFolderContent > sessionPosition[i])
                        subNodePosition = i;
                    sessionPosition[i] = currentFolderContent;
                }

                // Collections of generation 0 and 1 and finalizations with no new collection are
                // traced only at Verbose. Any higher generation is also passed to SelectPartition.
                if (subNodePosition == 0 || subNodePosition == 1)
                    childFilter.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", subNodePosition);
                else if (subNodePosition == -1)
                    childFilter.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                else
                {
                    childFilter.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", subNodePosition);
                    SelectPartition(String.Format("{0} collected generation {1}", ProcessUtil.DetachPane, subNodePosition));
                }
            }

            public static void PublishDirectory()
            {
                new DatabaseAttribute();
            }
        }
        /// <summary>
        /// Message command. Each call flips the shared flag and prints the new state.
        /// </summary>
        void UnregisterImage()
        {
            wrapperSet = !wrapperSet;
            Console.WriteLine("{0} GC messages on status bar.", wrapperSet ? "Show" : "Don't show");
        }
        
        /// <summary>
        /// MONitor command. "state" must be start or stop, matched without regard to case; anything
        /// else prints the usage line and returns without touching the timer.
        /// </summary>
        private void UncheckDatabase(StreamStack oldParentDocument)
        {
            if (!oldParentDocument.HideActivity("state"))
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }

            string sel;
            oldParentDocument.DetachPane("state", out sel);
            bool start = sel.Equals("start", StringComparison.InvariantCultureIgnoreCase);
            bool stop = sel.Equals("stop", StringComparison.InvariantCultureIgnoreCase);
            if (!start && !stop)
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }

            if (stop)
            {
                Console.WriteLine("Monitor stopped");
                // Infinite due time and period stop the timer without disposing it, so a later
                // start can reuse it.
                childKeywords.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }

            // Default interval when no "time" argument is given.
            int num = 1000;

            if (oldParentDocument.HideActivity("time"))
            {
                oldParentDocument.RegisterMenu("time", out num);
            }
            
            // A due time of 0 runs the callback at once. A period of 0 means it runs that once and
            // does not repeat.
            childKeywords.Change(0, num);
            Console.WriteLine("Monitor started. Checking every {0} milliseconds", num);
        }

        /// <summary>
        /// Timer callback. The parameter is the timer state and is unused.
        /// </summary>
        static void ProcessFile(object sessionPosition)
        {
            Console.WriteLine("Memory used {0}", StreamTable.DisposeMenu(GC.GetTotalMemory(false)));
        }

        /// <summary>
        /// Raises optionsCache. Copying the handler to a local keeps a concurrent unsubscribe from
        /// causing a null call. An exception from a subscriber propagates into the reporter loop
        /// and ends that thread.
        /// </summary>
        private void ReplaceConnection()
        {
            EventHandler oldParentDocument;
            oldParentDocument = optionsCacheHandler;
            if (oldParentDocument != null)
                oldParentDocument(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises lockInstance from the reporter thread, with the same local-copy pattern and
        /// exception behavior as ReplaceConnection.
        /// </summary>
        private void FindEditor()
        {
            EventHandler oldParentDocument;
            oldParentDocument = lockInstanceHandler;
            if (oldParentDocument != null)
                oldParentDocument(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises messageDisposed from the reporter thread, with the same pattern and exception
        /// behavior.
        /// </summary>
        private void GenerateDockingPane()
        {
            EventHandler oldParentDocument;
            oldParentDocument = messageDisposedHandler;
            if (oldParentDocument != null)
                oldParentDocument(this, EventArgs.Empty);
        }

        /// <summary>
        /// GRAB command. It allocates num arrays of len bytes, num defaulting to 1, and keeps them
        /// in optionsMap so the memory stays in use.
        /// </summary>
        void EditFile(StreamStack oldParentDocument)
        {
            if (oldParentDocument.HideActivity("bytes"))
            {
                int len;
                oldParentDocument.RegisterMenu("bytes", out len);
                int num = 1;
                
                if (oldParentDocument.HideActivity("num"))
                {
                    oldParentDocument.RegisterMenu("num", out num);
                }

                // The size is cast to long before multiplying, so large totals do not overflow
                // int. For example, 1,048,576 bytes × 3000 chunks is 3,145,728,000, which exceeds
                // int.MaxValue.
                Console.WriteLine("Grabbing {0} chunks of {1}, total {2}", num, StreamTable.DisposeMenu((long)len), StreamTable.DisposeMenu((long)len * num));
                for (int i = 0; i < num; i++)
                {
                    // A negative len makes this array creation throw OverflowException.
                    byte[] garbage = new byte[len];
                    optionsMap.Add(garbage);
                }
                    
            }
            else
            {
                Console.WriteLine("You must specify the number of bytes to grab");
            }
        }

        /// <summary>
        /// FREE command. With no "num" it releases every chunk; a larger num is clamped to the list
        /// size.
        /// </summary>
        void JoinBookmark(StreamStack oldParentDocument)
        {
            int num = optionsMap.Count;

            if (oldParentDocument.HideActivity("num"))
            {
                oldParentDocument.RegisterMenu("num", out num);
                if (num > optionsMap.Count)
                    num = optionsMap.Count;
            }

            Console.WriteLine("Freeing {0} chunks...", num);
            long total = 0;

            // Removes indices num-1 down to 0, which are the oldest chunks. Going downward keeps
            // the lower indices valid after each RemoveAt. A negative num skips the loop. The
            // memory is only reclaimed by a later collection.
            for (int i = num - 1; i >= 0; i--)
            {
                total += optionsMap[i].Length;
                optionsMap.RemoveAt(i);
            }

            Console.WriteLine("Freed {0} in total. Now {1} chunks left.", StreamTable.DisposeMenu((long)total), optionsMap.Count);
        }

        /// <summary>
        /// INstall command. It deletes any existing category and creates a fresh one. The reporter
        /// looks for the counter only when its thread starts, hence the restart message.
        /// </summary>
        void ExitDisk()
        {
            if (ProcessUtil.UncheckDatabase)
            {
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");

                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    ProcessDrive();
                }

                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
            }
        }

        /// <summary>
        /// COllect command. It reads "generation" and a GCCollectionMode name, then calls
        /// GC.Collect with them.
        /// </summary>
        void SelectFile(StreamStack oldParentDocument)
        {
            int num;
            oldParentDocument.RegisterMenu("generation", out num);
            GCCollectionMode mode;
            oldParentDocument.ShowXmlFile("mode", out mode);
            GC.Collect(num, mode);
        }

        /// <summary>
        /// Reporter loop, about once a millisecond. Each pass reads the GC heap, notes which
        /// generations collected, accumulates bytes freed, refreshes the working set about once a
        /// second and checks the three thresholds. Any exception ends the thread, and monitoring
        /// stops until the process restarts.
        /// </summary>
        void SplitActivator()
        {
            DatabaseFactory.DetachPane();
            PerformanceCounter countRef = null;

            // The counter is opened for writing only if the category already exists. Its instance
            // is named after the AppDomain, which is why ProcessDrive creates a multi-instance
            // category. A failure is traced, and the loop still runs without the counter.
            if (ProcessUtil.UncheckDatabase)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                    {
                        PerformanceCounter counter;
                        counter = new PerformanceCounter("PRIRORA Garbage", filterCache, AppDomain.CurrentDomain.FriendlyName);
                        counter.ReadOnly = false;
                        countRef = counter;
                    }
                }
                catch (Exception e)
                {
                    childFilter.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", e);
                }
            }

            try
            {
                long lastSize = GC.GetTotalMemory(false);
                long freed = 0;
                long countStarted = Stopwatch.GetTimestamp();
                long currentSize = Process.GetCurrentProcess().WorkingSet64;
                int countExists = Environment.TickCount;

                while (!Utils.ServerList.ApplicationIsShuttingDown)
                {
                    Thread.Sleep(1);

                    long ourSize = GC.GetTotalMemory(false);

                    string generation = string.Empty;

                    for (int i = 0; i <= GC.MaxGeneration; i++)
                    {
                        int now = GC.CollectionCount(i);
                        if (now > nextCategory[i])
                            generation += "[" + i + ":" + (now - nextCategory[i]) + "]";

                        nextCategory[i] = now;
                    }

                    // Only decreases between consecutive samples count as freed. Growth is not
                    // subtracted from the running total.
                    if (ourSize < lastSize)
                    {
                        if (childFilter.Switch.ShouldTrace(TraceEventType.Verbose))
                            childFilter.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", StreamTable.DisposeMenu(lastSize - ourSize), generation);

                        freed += (lastSize - ourSize);
                    }

                    lastSize = ourSize;

                    if (countRef != null)
                    {
                        long currentSizeRef = Stopwatch.GetTimestamp();

                        // When SelectionStack.DisposeMenu of the elapsed Stopwatch ticks exceeds
                        // 1000, the accumulated bytes are published in kilobytes and the total
                        // starts over.
                        if (SelectionStack.DisposeMenu(currentSizeRef - countStarted) > 1000f)
                        {
                            countRef.RawValue = freed / syncObjectCache;
                            countStarted = currentSizeRef;
                            freed = 0;
                        }
                    }

                    // The working set is read at most about once per second. Between reads the
                    // checks below use the last value.
                    if (countExists < Environment.TickCount - 1000)
                    {
                        currentSize = Process.GetCurrentProcess().WorkingSet64;
                        countExists = Environment.TickCount;
                    }

                    // Example: with a 200 MiB baseline, a heap of 305 MiB exceeds it by more than
                    // 100 MiB. That is logged and becomes the new baseline.
                    if (ourSize > urlList + sessionCount || ourSize < urlList - sessionCount ||
                            currentSize > categoryHeader + sessionCount || currentSize < categoryHeader - sessionCount)
                    {
                        childFilter.TraceEvent(TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}", StreamTable.DisposeMenu(GC.GetTotalMemory(false)), StreamTable.DisposeMenu(currentSize));
                        urlList = ourSize;
                        categoryHeader = currentSize;
                    }

                    // Either reading counts. The warning and event happen only once per episode,
                    // because categoryInitialized stays set until use falls below the normal
                    // level.
                    if (ourSize > windowCount || currentSize > windowCount)
                    {
                        if (!categoryInitialized)
                        {
                            childFilter.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.", StreamTable.DisposeMenu(ourSize), StreamTable.DisposeMenu(currentSize), StreamTable.DisposeMenu(windowCount));
                            categoryInitialized = true;
                            reasonPosition = Environment.TickCount;
                            FindEditor();
                        }
                    }

                    if (ourSize > urlID || currentSize > urlID)
                    {
                        // The maximum event fires only after the 30000 ms grace period has passed
                        // since reasonPosition. keywordsInstance is cleared when use is back to
                        // normal, so it fires at most once per high-use episode. Without a high
                        // event the grace period starts when the maximum is first exceeded.
                        if (reasonPosition == 0)
                            reasonPosition = Environment.TickCount;
                        // The unsigned difference survives TickCount wrapping. Starting at
                        // int.MaxValue - 10000 and reading int.MinValue + 25000 gives 35001, which
                        // is over the 30000 ms grace period.
                        if (!keywordsInstance && unchecked((uint)(Environment.TickCount - (int)reasonPosition)) > optionsInitialized)
                        {
                            childFilter.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.", StreamTable.DisposeMenu(ourSize), StreamTable.DisposeMenu(currentSize), StreamTable.DisposeMenu(urlID));
                            keywordsInstance = true;
                            ReplaceConnection();
                        }
                    }
                    else if (!categoryInitialized)
                        reasonPosition = 0;

                    // Both readings must be below the normal level, and only an open episode can
                    // end. Ending it also re-arms the high warning and the maximum event.
                    if (ourSize < uriHeader && currentSize < uriHeader && categoryInitialized)
                    {
                        childFilter.TraceEvent(TraceEventType.Information, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}", StreamTable.DisposeMenu(ourSize), StreamTable.DisposeMenu(currentSize), StreamTable.DisposeMenu(uriHeader));
                        categoryInitialized = false;
                        keywordsInstance = false;
                        reasonPosition = 0;
                        GenerateDockingPane();
                    }

                }
            }
            catch (Exception e)
            {
                childFilter.TraceEvent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", e);
            }
        }

        /// <summary>
        /// Show command. It prints the three thresholds, GC settings, per-generation collection
        /// counts, current and peak memory and the runtime version.
        /// </summary>
        private void BuildEmulator()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", StreamTable.DisposeMenu(urlID), StreamTable.DisposeMenu(windowCount), StreamTable.DisposeMenu(uriHeader));
            Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);

            Console.WriteLine("Garbage collections runs: ");
            for (int i = 0; i <= GC.MaxGeneration; i++)
                Console.Write("{0}:{1} ", i, GC.CollectionCount(i));

            Console.WriteLine("Memory used according to garbage collector {0}", StreamTable.DisposeMenu(GC.GetTotalMemory(false)));
            Console.WriteLine("Total physical memory used {0}", StreamTable.DisposeMenu(Process.GetCurrentProcess().WorkingSet64));
            Console.WriteLine("Maximum physical memory used {0}", StreamTable.DisposeMenu(Process.GetCurrentProcess().PeakWorkingSet64));

            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        /// <summary>
        /// Joins an enum's names with "|" for the help text, leaving a trailing separator. An enum
        /// with names A and B gives "A|B|".
        /// </summary>
        string FreeServer(Type sessionPosition)
        {
            string[] names = Enum.GetNames(sessionPosition);
            StringBuilder returnValue = new StringBuilder();
            foreach (string name in names)
            {
                returnValue.Append(name);
                returnValue.Append("|");
            }
            return returnValue.ToString();
        }

        /// <summary>
        /// SETLatency command. It reads the value back after setting it, so the printed mode is
        /// whatever the runtime actually reports.
        /// </summary>
        private void InsertConnection(StreamStack oldParentDocument)
        {
            GCLatencyMode mode;
            oldParentDocument.ShowXmlFile("mode", out mode);

            GCSettings.LatencyMode = mode;

            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }

        /// <summary>
        /// Creates a multi-instance category with one NumberOfItems32 counter named filterCache,
        /// matching the writable instance SplitActivator opens per AppDomain.
        /// </summary>
        private void ProcessDrive()
        {
            if (ProcessUtil.UncheckDatabase)
            {
                CounterCreationDataCollection countersss = new CounterCreationDataCollection();

                CounterCreationData counterData = new CounterCreationData();
                counterData.CounterType = PerformanceCounterType.NumberOfItems32;
                counterData.CounterName = filterCache;

                countersss.Add(counterData);

                PerformanceCounterCategory.Create("PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, countersss);
            }
        }
    }
}

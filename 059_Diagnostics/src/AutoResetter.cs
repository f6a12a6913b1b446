using System;
using System.Diagnostics;
using System.Text;
using System.Timers;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    #region AutoResetter class
    /// <summary>
    /// Class to make a periodic call to StubEventArgs.NavigateForm().
    /// 
    /// By default the call is made every 30 seconds.
    /// </summary>
    internal sealed class SelectionConverter : IDisposable
    {
        #region Private instance variables
        /// <summary>
        /// TraceSource to output debugging messages
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutoResetter");

        /// <summary>
        /// The StubEventArgs to call NavigateForm() on when the timer expires
        /// </summary>
        private StubEventArgs target;

        /// <summary>
        /// The timer that specifies how often StubEventArgs will be called.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// Backing store for Enabled property.
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Time of last call to StubEventArgs.NavigateForm()
        /// </summary>
        private DateTime? lastCall;
        #endregion

        #region Public static variables
        /// <summary>
        /// Default value for the ExitMethod property.
        /// 
        /// Should be 30 seconds.
        /// </summary>
        public readonly static TimeSpan handlerHandle = TimeSpan.FromSeconds(30);
        #endregion

        #region Interval backing store
        /// <summary>
        /// The time between calls.
        /// </summary>
        private TimeSpan interval = handlerHandle; 
        #endregion

        #region SelectionConverter constructor
        public SelectionConverter(StubEventArgs nameInstance)
        {
            target = nameInstance;

            // The timer is created stopped with the default 30-second interval; nothing is called
            // until FormatFile is set to true.
            timer = new Timer(interval.TotalMilliseconds);
            timer.AutoReset = true;
        }
        #endregion

        #region Public interface
        #region Enabled get;set; property
        /// <summary>
        /// If true the timer is started.
        /// </summary>
        public bool FormatFile
        {
            get
            {
                return enabled;
            }
            set
            {
                // Returning on an unchanged value keeps Timer_Elapsed from being subscribed twice,
                // which would call NavigateForm twice per tick.
                if (enabled == value)
                {
                    return;
                }

                enabled = value;
                if (enabled)
                {
                    if (!timer.Enabled)
                    {
                        // The handler is attached just before the start and removed when stopping,
                        // so a stopped instance holds no subscription.
                        timer.Elapsed += Timer_Elapsed;
                        timer.Start();
                        // lastCall starts at the moment of enabling so SortForm counts down from
                        // the full interval.
                        lastCall = DateTime.Now;
                    }
                }
                else if (timer.Enabled)
                {
                    timer.Elapsed -= Timer_Elapsed;
                    timer.Stop();
                    lastCall = null;
                }
            }
        }
        #endregion

        #region Interval get;set; property
        /// <summary>
        /// The time between calls to StubEventArgs.NavigateForm().
        /// </summary>
        /// <remarks>
        /// Setting this property to a new value changes the interval
        /// of the running timer.
        /// </remarks>
        public TimeSpan ExitMethod
        {
            get
            {
                return interval;
            }
            set
            {
                if (interval == value)
                {
                    return;
                }

                interval = value;
                // Changing Interval on a running Timer restarts its countdown, so lastCall is
                // moved to now while running.
                timer.Interval = interval.TotalMilliseconds;
                if (timer.Enabled)
                {
                    lastCall = DateTime.Now;
                }
            }
        }
        #endregion

        #region TimeToGo get property
        /// <summary>
        /// If Enabled is true this returns the time until the next call to
        /// StubEventArgs.NavigateForm. Returns null if the timer has been disabled.
        /// </summary>
        public TimeSpan? SortForm
        {
            get
            {
                if (FormatFile)
                {
                    // Copied to a local because the timer thread can set lastCall at the same
                    // time.
                    var last = lastCall;
                    // The result can be negative when a tick is late. With a 30 s interval and a
                    // last call 12 s ago, this gives 18 s.
                    return last.HasValue ?
                           (TimeSpan?)(interval - (DateTime.Now - last.Value)) :
                           null;
                }

                return null;
            }
        }
        #endregion

        #region Dispose() method
        /// <summary>
        /// Makes sure no more calls are made to the StubEventArgs object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #endregion

        #region Private methods
        /// <summary>
        /// Calls StubEventArgs.NavigateForm().
        /// </summary>
        private void CyclicPoll()
        {
            // Copied to a local so Dispose clearing target on another thread between the check and
            // the call cannot cause a null reference.
            StubEventArgs current = target;
            if (current != null)
            {
                current.NavigateForm();
            }
            // Set after the call, so the countdown in SortForm also includes the time spent in
            // NavigateForm.
            lastCall = DateTime.Now;
        }

        /// <summary>
        /// Called when the timer is elapsed. Just calls the private CyclicPoll method.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                TextFileContext.CloseDirectory("Timer_Elapsed");
                CyclicPoll();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                // Exceptions are rethrown only when ProcessUtil.ViewQueue is set; otherwise they
                // are logged and the timer keeps running.
                if (ProcessUtil.ViewQueue)
                {
                    throw;
                } ;
            }
            finally
            {
                // Runs on every exit path, so it pairs with the CloseDirectory call at the start
                // even when an exception is thrown.
                TextFileContext.ViewAction();
            }
        }

        /// <summary>
        /// Disposes of the object which effectively stops the timer from being elapsed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped before target is cleared, and CyclicPoll tolerates a null
                // target for a tick already in flight.
                FormatFile = false;
                timer.Dispose();
                target = null;
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Class to perform test of garbage collection and memory diagnostic.
    /// </summary>
    /// <remarks>
    /// Used to test the memory leak detection module.
    /// The GRAB command allocates chunks of memory and the FREE command
    /// releases them again, so that the leak detection can be tested.
    /// 
    /// The GARBAGE command includes subcommands to force a garbage collection
    /// so that it is possible to test if a potential memory leak is a false
    /// alarm due to garbage collection not being run.
    /// </remarks>
    public class CommandProvider
    {
        #region Private variables
        private long lastReportedGcMemory;
        private long lastReportedPhysicalMemory;
        #endregion

        #region Predefined limits
        /// <summary>
        /// One gigabyte
        /// </summary>
        public const long nameInstance = (long)1024 * 1024 * 1024;

        /// <summary>
        /// One megabyte
        /// </summary>
        public const long handlerHandle = (long)1024 * 1024;

        /// <summary>
        /// One kilobyte in size
        /// </summary>
        public const long childOutput = (long)1024;

        /// <summary>
        /// Length of grace period in milliseconds.
        /// </summary>
        private const long GracePeriod = 30 * 1000;

        /// <summary>
        /// Default difference in GC memory used that gets logged.
        /// </summary>
        public const long wrapperInstance = (long)100 * 1024 * 1024;

        /// <summary>
        /// Default difference in physical memory used that gets logged.
        /// </summary>
        public const long pathEnabled = (long)25 * 1024 * 1024;
        #endregion

        #region Variables
        /// <summary>
        /// A TraceSource object used for debugging
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GarbageTest", SourceLevels.Information);

        /// <summary>
        /// List containing memory chunks to test the server.
        /// </summary>
        private readonly System.Collections.Generic.List<byte[]> chunks = new System.Collections.Generic.List<byte[]>();

        /// <summary>
        /// If allocate memory than the ammount specified in this variable
        /// an event is generated.
        /// </summary>
        private readonly long maxMemory;

        /// <summary>
        /// Number of bytes in use above which we signal warnings.
        /// </summary>
        private readonly long highMemory;

        /// <summary>
        /// Number of bytes usage we go back to normal.
        /// </summary>
        private readonly long normalMemory;

        /// <summary>
        /// The timer that reports memory usage while enabled.
        /// </summary>
        private readonly System.Threading.Timer monitorTimer = new System.Threading.Timer(ShowMonitorInformation);

        /// <summary>
        /// Differece between consuctitive GC memory used values that has to be obtained to
        /// log a message to the console.
        /// </summary>
        private readonly long gcMemoryDelta;

        /// <summary>
        /// Difference between consuctitive physical memeory used values that has to be obtained to
        /// log a message to the console.
        /// </summary>
        private readonly long physicalMemoryDelta;

        /// <summary>
        /// True iff maximum allowed memory has been exceeded.
        /// </summary>
        private bool maxExceeded = false;

        /// <summary>
        /// True iff warning level memory usage has been exceeded.
        /// </summary>
        private bool highExceeded = false;
        
        /// <summary>
        /// Tick count at which the warning level memory usage was exceeded.
        /// </summary>
        private long highSince = 0;

        /// <summary>
        /// If true output messages on the status bar.
        /// </summary>
        private static bool showMessages;

        /// <summary>
        /// Array to hold information about the number of garbage collections for the
        /// different generations. Used to report the number of new collections for each
        /// generation when memory has been freed.
        /// </summary>
        private readonly static int[] collectionCounts = new int[GC.MaxGeneration + 1];
        #endregion

        #region public delegate void FunctionOptions(string message)
        public delegate void FunctionOptions(string message);
        #endregion

        #region Public events
        /// <summary>
        /// Triggered when garbage has been collecting on behalf of some service.
        /// </summary>
        public static event FunctionOptions lastNames;

        /// <summary>
        /// Triggered when memory use is beyond maximum allowed limit.
        /// </summary>
        public static event EventHandler handlerCollection;

        /// <summary>
        /// Triggered when memory use is high.
        /// </summary>
        public static event EventHandler parentValues;

        /// <summary>
        /// Triggered when memory use is back to normal from above high level.
        /// </summary>
        public static event EventHandler currentPropStore;
        #endregion

        #region CommandProvider constructor
        /// <summary>
        /// Registers the garbage collection test commands and starts the
        /// memory size reporter thread.
        /// </summary>
        /// <param name="nameInstance">Maximum allowed memory use.</param>
        /// <param name="handlerHandle">Memory use above which memory use is high.</param>
        /// <param name="childOutput">Memory use below which memory use is back to normal.</param>
        /// <param name="queryMap">Difference in physical memory used that gets logged, 0 for the default.</param>
        /// <param name="wrapperInstance">Difference in GC memory used that gets logged, 0 for the default.</param>
        public CommandProvider(long nameInstance = long.MaxValue, long handlerHandle = long.MaxValue, long childOutput = 0, long queryMap = CommandProvider.pathEnabled, long wrapperInstance = CommandProvider.wrapperInstance)
        {
            maxMemory = nameInstance;
            highMemory = handlerHandle;
            normalMemory = childOutput;
            // Zero means use the default delta, so a delta of zero cannot be chosen.
            gcMemoryDelta = wrapperInstance == 0 ? CommandProvider.wrapperInstance : wrapperInstance;
            physicalMemoryDelta = queryMap == 0 ? pathEnabled : queryMap;

            ConnectionStream commands = Singleton<PageLoader>.Instance.HidePage("Garbage", "Garbage collection tests");
            commands.BatchBuildNetwork(new DeploymentSerializer("Show", "Show garbage collector settings", new BitmapScope(Show)));
            commands.BatchBuildNetwork(new DeploymentSerializer("SETLatency", "Sets latency mode", new OutlineType(SetLatency), new ToolbarStream[] { new DockingPaneHelper("mode", "Latency mode to use (" + EnumNames(typeof(System.Runtime.GCLatencyMode)) + ")", new object[0]) }));
            commands.BatchBuildNetwork(new DeploymentSerializer("COllect", "Force garbage collector to run, with arguments.", new OutlineType(Collect), new ToolbarStream[] { new DockingPaneHelper("generation", "Generation to collect", new object[0]), new DockingPaneHelper("mode", "Mode for garbage collection (" + EnumNames(typeof(GCCollectionMode)) + ")", new object[0]) }));
            commands.BatchBuildNetwork(new DeploymentSerializer("Force", "Force a full GC in the same way the app does.", new OutlineType(ForceCollect), new ToolbarStream[] { new DomainSerializer("loh", "Compact Large Object Heap", new object[0]) }));
            commands.BatchBuildNetwork(new DeploymentSerializer("GRAB", "Grab some memory", new OutlineType(Grab), new ToolbarStream[] { new DockingPaneHelper("bytes", "Size in bytes of chunk to grab", new object[0]), new DomainSerializer("num", "Number of chunks to grab", new object[0]) }));
            commands.BatchBuildNetwork(new DeploymentSerializer("FREE", "Free some memory", new OutlineType(Free), new ToolbarStream[] { new DomainSerializer("num", "Number of chunks to remove", new object[0]) }));
            commands.BatchBuildNetwork(new DeploymentSerializer("MONitor", "Monitor memory usage: Monitor (start/stop) [milliseconds between checks]", new OutlineType(MonitorMemory), new ToolbarStream[] { new DockingPaneHelper("state", "start/stop", new object[0]), new DomainSerializer("time", "Time in milliseconds between messages. 0 to disable", new object[0]) }));
            commands.BatchBuildNetwork(new DeploymentSerializer("Message", "Toggles showing of GC messages on the status bar", new BitmapScope(ToggleMessages)));

            GcWatcher.Install();

            // Baselines are taken here, before the reporter thread starts, so its first comparison
            // has values to compare against.
            lastReportedGcMemory = GC.GetTotalMemory(false);
            lastReportedPhysicalMemory = Process.GetCurrentProcess().WorkingSet64;

            // A background thread, so it does not keep the process alive at exit.
            System.Threading.Thread reporter = new System.Threading.Thread(ReportMemorySize)
            {
                IsBackground = true,
                Name = "Memory Size Reporter",
                Priority = System.Threading.ThreadPriority.Highest
            };
            reporter.Start();
            TextFileContext.ExitContext(reporter);
        }
        #endregion

        #region public static void SearchOptions
        /// <summary>
        /// Performing a WaitForPendingFinalizers() and GC.Collect() does not always
        /// seem to collect everything as expected. This method also waits 1 second
        /// and does another GC.Collect() which seems to collect more.
        /// </summary>
        /// <param name="nameInstance">The name of the guy who wants garbage collection.</param>
        /// <param name="handlerHandle">If true the large object heap is compacted too.</param>
        public static void SearchOptions(string nameInstance, bool handlerHandle = true)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Collecting garbage on behalf of \"{0}\"{1}.", nameInstance, handlerHandle ? " (including LOH)" : "");
            int start = Environment.TickCount;
            if (handlerHandle)
            {
                // CompactOnce applies only to the next full blocking collection, which is the
                // first GC.Collect below; the setting then returns to its default.
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            }

            // The second collection below reclaims objects kept alive until their finalizers ran
            // after this first one.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Sleep 1 second to give the GC a chance to
            // collect the garbage left after finalization.
            System.Threading.Thread.Sleep(1000);

            GC.Collect();

            int end = Environment.TickCount;
            trace.TraceEvent(TraceEventType.Information, 0, "Collecting garbage took {0}ms", end - start);
        } 
        #endregion

        #region private static void ShowStatusMessage(string message)
        /// <summary>
        /// If requested output message on the status bar.
        /// </summary>
        /// <param name="message">string to output.</param>
        private static void ShowStatusMessage(string message)
        {
            if (!showMessages)
            {
                return;
            }

            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null reference.
            var handler = lastNames;
            if (handler != null)
            {
                handler(message);
            }
        } 
        #endregion

        #region private string EnumNames(Type enumType)
        /// <summary>
        /// Builds a list of the names of an enum separated by '|'.
        /// </summary>
        /// <param name="enumType">The enum type.</param>
        private string EnumNames(Type enumType)
        {
            StringBuilder names = new StringBuilder();
            foreach (string name in Enum.GetNames(enumType))
            {
                // Every name is followed by '|', so the result ends with a trailing separator.
                names.Append(name);
                names.Append("|");
            }

            return names.ToString();
        }
        #endregion

        #region private void ForceCollect(ProjectConverter args)
        /// <summary>
        /// Force a full garbage collection in the same way the app does.
        /// </summary>
        /// <param name="args">parameters.</param>
        private void ForceCollect(ProjectConverter args)
        {
            // When "loh" is absent the LOH is compacted by default, matching SearchOptions.
            if (args.ClearComponent("loh"))
            {
                bool compactLoh;
                args.ViewFunction("loh", out compactLoh);
                SearchOptions("YOU", compactLoh);
            }
            else
            {
                SearchOptions("YOU", true);
            }
        }
        #endregion

        #region private void ToggleMessages()
        /// <summary>
        /// Toggles showing of GC messages on the status bar.
        /// </summary>
        private void ToggleMessages()
        {
            showMessages = !showMessages;
            Console.WriteLine("{0} GC messages on status bar.", showMessages ? "Show" : "Don't show");
        }
        #endregion

        #region private void MonitorMemory(ProjectConverter args)
        /// <summary>
        /// Starts or stops the timer that outputs the memory used.
        /// </summary>
        /// <param name="args">parameters.</param>
        private void MonitorMemory(ProjectConverter args)
        {
            if (!args.ClearComponent("state"))
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }

            string state;
            args.CloseDirectory("state", out state);
            bool start = state.Equals("start", StringComparison.InvariantCultureIgnoreCase);
            bool stop = state.Equals("stop", StringComparison.InvariantCultureIgnoreCase);
            if (!start && !stop)
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }

            if (stop)
            {
                Console.WriteLine("Monitor stopped");
                // Infinite for both due time and period stops the timer without disposing it, so a
                // later start can reuse it.
                monitorTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                return;
            }

            // Defaults to one second when no time is given. A period of 0 makes the timer fire
            // once only, matching "0 to disable" for repeats.
            int period = 1000;
            if (args.ClearComponent("time"))
            {
                args.ExitMethod("time", out period);
            }

            // A due time of 0 prints the first reading at once.
            monitorTimer.Change(0, period);
            Console.WriteLine("Monitor started. Checking every {0} milliseconds", period);
        }
        #endregion

        #region private class GcWatcher
        private class GcWatcher
        {
            #region constructor
            public GcWatcher()
            {
            } 
            #endregion

            #region finalizer
            /// <summary>
            /// Static so the flag and counts survive across the chain of GcWatcher instances; each
            /// finalizer replaces itself with a new unreferenced instance.
            /// </summary>
            private static bool contextSet = false;

            private static readonly int[] lastCounts = new int[GC.MaxGeneration + 1];

            /// <summary>
            /// Each instance is unreachable from birth, so its finalizer runs after a collection
            /// that reaches it; creating a replacement keeps one watcher alive for the life of the
            /// process. Shutdown and domain unload stop the chain so finalization can finish.
            /// </summary>
            ~GcWatcher()
            {
                if (Environment.HasShutdownStarted)
                {
                    return;
                }
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                {
                    return;
                }

                if (!contextSet)
                {
                    TextFileContext.CloseDirectory("Finalizer");
                    contextSet = true;
                }

                // Create a new instance so that this finalizer runs again
                // after the next garbage collection.
                _ = new GcWatcher();

                // GC.Collect() was called so see which generation was collected.
                int generation = -1;

                // Determine the highest generation collected by comparing the
                // collection counts with the ones seen last time.
                for (int gen = 0; gen <= GC.MaxGeneration; ++gen)
                {
                    // Only the highest generation whose count rose is kept, because the loop runs
                    // upwards and overwrites generation. For example, counts rising in gens 0, 1
                    // and 2 give generation 2. lastCounts is updated for every generation either
                    // way so the next run compares against fresh values.
                    int count = GC.CollectionCount(gen);
                    if (count > lastCounts[gen])
                    {
                        generation = gen;
                    }

                    lastCounts[gen] = count;
                }

                // Only collections of generation 2 or higher reach the status bar; generations 0
                // and 1 are traced at Verbose only.
                if (generation == 0 || generation == 1)
                {
                    // GC.Collect() collects generation 0 or 1
                    trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);
                }
                else if (generation == -1)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", generation);

                    // Output message on status bar
                    ShowStatusMessage(string.Format("{0} collected generation {1}", ProcessUtil.NavigateForm, generation));
                }
            } 
            #endregion

            #region public static void Install()
            /// <summary>
            /// Called when the CommandProvider is created to install the
            /// finalizer.
            /// </summary>
            public static void Install()
            {
                // The instance is discarded on purpose so that it becomes eligible for
                // finalization at the next collection, which starts the finalizer chain.
                _ = new GcWatcher();
            }
            #endregion
        } 
        #endregion

        #region private static void ShowMonitorInformation
        /// <summary>
        /// Called each time the timer expires, outputs memory used.
        /// </summary>
        /// <param name="state">State object not used.</param>
        private static void ShowMonitorInformation(object state)
        {
            try
            {
                TextFileContext.CloseDirectory("ShowMonitorInformation");
                Console.WriteLine("Memory used {0}", RegistryInfo.ReplaceCondition(GC.GetTotalMemory(false)));
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ShowMonitorInformation failed with {0}", ex);
                if (ProcessUtil.ViewQueue)
                {
                    throw;
                } ;
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        } 
        #endregion

        #region private void OnMaxMemoryExceeded()
        private void OnMaxMemoryExceeded()
        {
            EventHandler handler = handlerCollection;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnHighMemory()
        {
            EventHandler handler = parentValues;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnNormalMemory()
        {
            EventHandler handler = currentPropStore;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        } 
        #endregion

        #region private void Grab
        /// <summary>
        /// Grab a chunk of memory of the specified size.
        /// </summary>
        /// <param name="args"></param>
        private void Grab(ProjectConverter args)
        {
            int bytes;
            if (args.ClearComponent("bytes"))
            {
                args.ExitMethod("bytes", out bytes);

                int count = 1;
                if (args.ClearComponent("num"))
                {
                    args.ExitMethod("num", out count);
                }

                // Cast to long so bytes times count does not overflow int in the message.
                Console.WriteLine("Grabbing {0} chunks of {1}, total {2}", count, RegistryInfo.ReplaceCondition(bytes), RegistryInfo.ReplaceCondition((long)bytes * count));

                for (int index = 0; index < count; ++index)
                {
                    // Each chunk is kept in the list so it stays reachable until FREE removes it.
                    byte[] chunk = new byte[bytes];
                    chunks.Add(chunk);
                }
            }
            else
            {
                Console.WriteLine("You must specify the number of bytes to grab");
            }

            return;
        }
        #endregion

        #region private void Free
        /// <summary>
        /// Remove previously grabbed chunks of memory
        /// </summary>
        /// <param name="args"></param>
        private void Free(ProjectConverter args)
        {
            int count = chunks.Count;
            if (args.ClearComponent("num"))
            {
                args.ExitMethod("num", out count);
                // The count is clamped to the number of chunks held, so asking for too many frees
                // all of them.
                if (count > chunks.Count)
                {
                    count = chunks.Count;
                }
            }

            Console.WriteLine("Freeing {0} chunks...", count);
            long freed = 0;
            // Removing from the end keeps the indexes of the remaining items valid and avoids
            // shifting the list.
            for (int index = count - 1; index >= 0; --index)
            {
                // A long total, so grabbed chunks summing to more than int.MaxValue bytes fit.
                freed += chunks[index].Length;
                chunks.RemoveAt(index);
            }

            Console.WriteLine("Freed {0} in total. Now {1} chunks left.", RegistryInfo.ReplaceCondition(freed), chunks.Count);
        } 
        #endregion

        #region private void Collect
        /// <summary>
        /// Force garbage collector to run with given parameters.
        /// </summary>
        /// <param name="args">parameters.</param>
        private void Collect(ProjectConverter args)
        {
            // A generation above GC.MaxGeneration or below 0 is handled by GC.Collect, not here.
            args.ExitMethod("generation", out int generation);

            args.ViewAction("mode", out GCCollectionMode mode); GC.Collect(generation, mode);
        } 
        #endregion

        #region private void ReportMemorySize()
        /// <summary>
        /// Look for high memory usage in a loop and then report on it
        /// if it's getting too high.
        /// </summary>
        private void ReportMemorySize()
        {
            TextFileContext.ExitContext();
            try
            {
                long previousGcMemory;
                long physicalMemory;

                previousGcMemory = GC.GetTotalMemory(false);
                physicalMemory = Process.GetCurrentProcess().WorkingSet64;

                while (!DeviceSite.ApplicationIsShuttingDown)
                {
                    // Checks run every 10 seconds; the shutdown flag is read only between sleeps,
                    // so exit can lag by up to that long.
                    System.Threading.Thread.Sleep(10000);

                    long gcMemory = GC.GetTotalMemory(false);


                    string collections = string.Empty;

                    // Loop through GC generations and collect
                    // information about any new collections.
                    for (int gen = 0; gen <= GC.MaxGeneration; ++gen)
                    {
                        int count = GC.CollectionCount(gen);
                        // collectionCounts is static, so its baseline is shared by all
                        // CommandProvider instances. The string lists new collections per
                        // generation, e.g. "[0:3][1:1]".
                        if (count > collectionCounts[gen])
                        {
                            collections = collections + "[" + gen + ":" + (count - collectionCounts[gen]) + "]";
                        }

                        collectionCounts[gen] = count;
                    }

                    if (gcMemory < previousGcMemory && trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", RegistryInfo.ReplaceCondition(previousGcMemory - gcMemory), collections);
                    }

                    previousGcMemory = gcMemory;
                    physicalMemory = Process.GetCurrentProcess().WorkingSet64;


                    // A line is logged only when either value moves by more than its delta from
                    // the last logged value, so slow drift is reported in steps. With the default
                    // GC delta of 100 MB and a last logged 200 MB, GC memory must pass 300 MB or
                    // fall under 100 MB.
                    if (gcMemory > lastReportedGcMemory + gcMemoryDelta || gcMemory < lastReportedGcMemory - gcMemoryDelta || physicalMemory > lastReportedPhysicalMemory + physicalMemoryDelta || physicalMemory < lastReportedPhysicalMemory - physicalMemoryDelta)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}", RegistryInfo.ReplaceCondition(GC.GetTotalMemory(false)), RegistryInfo.ReplaceCondition(physicalMemory));
                        // Both baselines are reset together even if only one of them moved past
                        // its delta.
                        lastReportedGcMemory = gcMemory;
                        lastReportedPhysicalMemory = physicalMemory;
                    }

                    // Check high memory mark
                    if (gcMemory > highMemory || physicalMemory > highMemory)
                    {
                        if (!highExceeded)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.", RegistryInfo.ReplaceCondition(gcMemory), RegistryInfo.ReplaceCondition(physicalMemory), RegistryInfo.ReplaceCondition(highMemory));
                            highExceeded = true;
                            highSince = Environment.TickCount;
                            OnHighMemory();
                        }
                    }

                    // Check maximum memory mark
                    if (gcMemory > maxMemory || physicalMemory > maxMemory)
                    {
                        // Only report once the grace period has passed. Without a high report
                        // the grace period starts when the maximum is first exceeded.
                        if (highSince == 0)
                            highSince = Environment.TickCount;
                        if (!maxExceeded && unchecked((uint)(Environment.TickCount - (int)highSince)) > GracePeriod)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.", RegistryInfo.ReplaceCondition(gcMemory), RegistryInfo.ReplaceCondition(physicalMemory), RegistryInfo.ReplaceCondition(maxMemory));
                            maxExceeded = true;
                            OnMaxMemoryExceeded();
                        }
                    }
                    else if (!highExceeded)
                        highSince = 0;

                    // Check if we are no longer in a bad mode.
                    if (gcMemory < normalMemory && physicalMemory < normalMemory && highExceeded)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}", RegistryInfo.ReplaceCondition(gcMemory), RegistryInfo.ReplaceCondition(physicalMemory), RegistryInfo.ReplaceCondition(normalMemory));
                        highExceeded = false;
                        maxExceeded = false;
                        highSince = 0;
                        OnNormalMemory();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and the thread; monitoring does not restart.
                trace.TraceEvent(TraceEventType.Error, 0, "Memory size reporter thread exits due to {0}", ex);
            }
        } 
        #endregion

        #region private void Show
        /// <summary>
        /// Outputs more detailed memory diagnosic messages.
        /// </summary>
        private void Show()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", RegistryInfo.ReplaceCondition(maxMemory), RegistryInfo.ReplaceCondition(highMemory), RegistryInfo.ReplaceCondition(normalMemory));
            Console.WriteLine("Garbage collection in server mode {0}", System.Runtime.GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", System.Runtime.GCSettings.LatencyMode);
            Console.WriteLine("Garbage collections runs: ");
            for (int gen = 0; gen <= GC.MaxGeneration; ++gen)
            {
                Console.Write("{0}:{1} ", gen, GC.CollectionCount(gen));
            }

            Console.WriteLine("Memory used according to garbage collector {0}", RegistryInfo.ReplaceCondition(GC.GetTotalMemory(false)));
            Console.WriteLine("Total physical memory used {0}", RegistryInfo.ReplaceCondition(Process.GetCurrentProcess().WorkingSet64));
            Console.WriteLine("Maximum physical memory used {0}", RegistryInfo.ReplaceCondition(Process.GetCurrentProcess().PeakWorkingSet64));
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        } 
        #endregion

        #region private void SetLatency(ProjectConverter args)
        /// <summary>
        /// Set GCLatencyMode and output it to the console. The latency mode might
        /// not be set on return because the assigner has some internal logic re server
        /// mode and latency mode.
        /// </summary>
        /// <param name="args"></param>
        private void SetLatency(ProjectConverter args)
        {
            args.ViewAction("mode", out System.Runtime.GCLatencyMode mode);
            System.Runtime.GCSettings.LatencyMode = mode;
            // Reads back the actual mode because the runtime may not accept the requested one, for
            // example in server GC.
            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", System.Runtime.GCSettings.LatencyMode);
        }
        #endregion
    }
}

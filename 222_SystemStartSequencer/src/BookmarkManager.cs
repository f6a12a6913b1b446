/*
 * Tracks the start-up state of one identified item: flag and percentage properties, each backed by
 * a plain field with no validation, plus two stopwatches that run from construction. LoadBuilder
 * snapshots both elapsed times into a new ConfigStack. The Delete and Dispose methods restart the
 * timers, and ConnectPath suspends the item and stops both timers at zero. CheckTemplate only
 * lifts the suspension, and FreeStream writes every property and both timer readings to the
 * console.
 */
namespace SystemStartSequencer
{
    using System.Diagnostics;

    public class BookmarkManager : IconCollection
    {
        /// <summary>
        /// Main timer, shown as "Stopwatch" by FreeStream and as Timestamp by LoadBuilder.
        /// </summary>
        private readonly Stopwatch activeKeywords = Stopwatch.StartNew();
        /// <summary>
        /// Second timer, shown as "Stopwatch GUI" and as TimestampGui; only DisposeAction and
        /// ConnectPath act on it together with the main timer.
        /// </summary>
        private readonly Stopwatch urlList = Stopwatch.StartNew();
        private string logSet;
        private bool lastPropStore;
        private bool userDataMap;
        private int lastManager;
        private bool pathDisposed;
        private SystemStartSequencer.PluginAttribute parentGenerator;
        private bool optionsEnabled;
        private bool sessionMap;
        private bool cancelMap;
        private bool currentUserData;
        private bool nodeList;
        private int rootTimer;
        private string currentReason;
        private bool fontCollection;

        /// <summary>
        /// Properties not set here, such as IncludeInProgress, Restarted, the request flags,
        /// PercentClosed and LocalInformationEndpoint, keep their field defaults of false, 0 and
        /// null.
        /// </summary>
        public BookmarkManager(string id)
        {
            this.Id = id;
            this.Suspended = false;
            this.Faulted = false;
            this.PercentStarted = 0;
            // Bitness starts as PluginAttribute.Unknown until a caller sets it.
            this.ProcessBitness = PluginAttribute.Unknown;
            this.StackDumping = false;
        }

        public string Id
        {
            get
            {
                return this.logSet;
            }

            // Only the constructor assigns Id, so it stays fixed for the life of the instance.
            private set
            {
                this.logSet = value;
            }
        }

        public bool Suspended
        {
            get
            {
                return this.lastPropStore;
            }

            set
            {
                this.lastPropStore = value;
            }
        }

        public bool Faulted
        {
            get
            {
                return this.userDataMap;
            }

            set
            {
                this.userDataMap = value;
            }
        }

        /// <summary>
        /// Stored as given with no range check; nothing here keeps it between 0 and 100.
        /// </summary>
        public int PercentStarted
        {
            get
            {
                return this.lastManager;
            }

            set
            {
                this.lastManager = value;
            }
        }

        public bool IncludeInProgress
        {
            get
            {
                return this.pathDisposed;
            }

            set
            {
                this.pathDisposed = value;
            }
        }

        public PluginAttribute ProcessBitness
        {
            get
            {
                return this.parentGenerator;
            }

            set
            {
                this.parentGenerator = value;
            }
        }

        public bool Restarted
        {
            get
            {
                return this.optionsEnabled;
            }

            set
            {
                this.optionsEnabled = value;
            }
        }

        public bool RestartRequested
        {
            get
            {
                return this.sessionMap;
            }

            set
            {
                this.sessionMap = value;
            }
        }

        public bool GarbageCollectionRequested
        {
            get
            {
                return this.cancelMap;
            }

            set
            {
                this.cancelMap = value;
            }
        }

        public bool FullMemoryDumpRequested
        {
            get
            {
                return this.currentUserData;
            }

            set
            {
                this.currentUserData = value;
            }
        }

        public bool GcDumpRequested
        {
            get
            {
                return this.nodeList;
            }

            set
            {
                this.nodeList = value;
            }
        }

        /// <summary>
        /// Accepts any int, like PercentStarted; DisposeAction puts it back to 0.
        /// </summary>
        public int PercentClosed
        {
            get
            {
                return this.rootTimer;
            }

            set
            {
                this.rootTimer = value;
            }
        }

        public string LocalInformationEndpoint
        {
            get
            {
                return this.currentReason;
            }

            set
            {
                this.currentReason = value;
            }
        }

        public bool StackDumping
        {
            get
            {
                return this.fontCollection;
            }

            set
            {
                this.fontCollection = value;
            }
        }

        /// <summary>
        /// The Id line gets the prefix unindented and every other line gets two spaces before the
        /// prefix, so prefix "- " gives "- Id a" then "  - Suspended False". Readings are taken
        /// without the lock, so the two timer values are not one snapshot.
        /// </summary>
        public void FreeStream(string linePrefix)
        {
            System.Console.WriteLine("{0}Id {1}", linePrefix, this.Id);
            System.Console.WriteLine("  {0}Suspended {1}", linePrefix, this.Suspended);
            System.Console.WriteLine("  {0}Faulted {1}", linePrefix, this.Faulted);
            // Milliseconds are printed here, while LoadBuilder reports TimeSpan ticks (100 ns).
            System.Console.WriteLine("  {0}Stopwatch {1}ms", linePrefix, this.activeKeywords.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Stopwatch GUI {1}ms", linePrefix, this.urlList.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Percent Started {1}", linePrefix, this.PercentStarted);
            System.Console.WriteLine("  {0}Include In Progress {1}", linePrefix, this.IncludeInProgress);
            System.Console.WriteLine("  {0}Process Bitness {1}", linePrefix, this.ProcessBitness);
            System.Console.WriteLine("  {0}Restarted {1}", linePrefix, this.Restarted);
            System.Console.WriteLine("  {0}Restart Requested {1}", linePrefix, this.RestartRequested);
            System.Console.WriteLine(
                "  {0}Garbage Collection Requested {1}",
                linePrefix,
                this.GarbageCollectionRequested);
            System.Console.WriteLine(
                "  {0}Full Memory Dump Requested {1}",
                linePrefix,
                this.FullMemoryDumpRequested);
            System.Console.WriteLine("  {0}GC Dump Requested {1}", linePrefix, this.GcDumpRequested);
            System.Console.WriteLine("  {0}Percent Closed {1}", linePrefix, this.PercentClosed);
            // A null endpoint, its value until set, prints as nothing after the label.
            System.Console.WriteLine(
                "  {0}Local Information Endpoint {1}",
                linePrefix,
                this.LocalInformationEndpoint);
            System.Console.WriteLine("  {0}Stack Dumping {1}", linePrefix, this.StackDumping);
        }

        /// <summary>
        /// Builds a fresh ConfigStack on each get, reading both timers under the lock so a restart
        /// or reset cannot fall between them; 1.5 s elapsed gives Timestamp 15,000,000.
        /// </summary>
        public ConfigStack LoadBuilder
        {
            get
            {
                ConfigStack ret = new ConfigStack();
                lock (this)
                {
                    ret.Timestamp = this.activeKeywords.Elapsed.Ticks;
                    ret.TimestampGui = this.urlList.Elapsed.Ticks;
                }

                return ret;
            }
        }

        public void DeleteBuilder()
        {
            lock (this)
            {
                // Restart zeroes the timer and keeps it running, so it also starts it again after
                // ConnectPath stopped it.
                this.activeKeywords.Restart();
            }
        }

        public void DeleteResource()
        {
            lock (this)
            {
                this.urlList.Restart();
            }
        }

        /// <summary>
        /// Each restart takes the lock on its own, so a LoadBuilder snapshot between the two calls
        /// can show the main timer restarted and the GUI timer not. Suspended is left as it is.
        /// </summary>
        public void DisposeAction()
        {
            this.DeleteBuilder();
            this.DeleteResource();
            this.Faulted = false;
            this.PercentClosed = 0;
        }

        public void ConnectPath()
        {
            lock (this)
            {
                this.Suspended = true;
                // Reset stops both timers at zero, unlike Restart; they read 0 until
                // DeleteBuilder, DeleteResource or DisposeAction runs.
                this.activeKeywords.Reset();
                this.urlList.Reset();
            }
        }

        public void CheckTemplate()
        {
            // Lifts the suspension only; timers stopped by ConnectPath stay stopped at zero.
            this.Suspended = false;
        }
    }
}

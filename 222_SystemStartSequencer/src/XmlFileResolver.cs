using System;
using System.Diagnostics;


namespace SystemStartSequencer
{
    #region Methods

    /// <summary>
    /// Shared status of one monitored process, read and set by the monitor thread and by the code
    /// that receives updates from the application. Two stopwatches measure the time since the last
    /// update and since the last GUI update. The timer members lock this instance so a read never
    /// interleaves with a restart; the flag and percent properties are plain fields with no
    /// locking.
    /// </summary>
    public class XmlFileResolver : ConfigSerializer
    {
        #region Fields

        /// <summary>
        /// Time since UpdateProcess last ran; OrderClient reports it as Timestamp.
        /// </summary>
        private readonly Stopwatch childLock;

        /// <summary>
        /// Time since LoadPane last ran; OrderClient reports it as TimestampGui.
        /// </summary>
        private readonly Stopwatch syncObjectInitialized;

        private string generatorCount;

        private bool containerDisposed;

        private bool firstTimer;

        private int firstManager;

        private bool optionsHeader;

        private Bitness valuesToken;

        private bool propStoreDisposed;

        private bool timerMap;

        private bool nameMap;

        private bool filterList;

        private int parentCancel;

        private string queryDisposed;

        private bool rootHandler;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initialize a new instance of the <see cref="XmlFileResolver" /> class and setting its initial
        ///     values.
        /// </summary>
        /// <param name="id">
        ///     Unique id of this process monitor.
        /// </param>
        public XmlFileResolver(string id)
        {
            // Both timers run from construction, so a process that never sends an update still
            // ages toward the monitor's timeouts.
            childLock = Stopwatch.StartNew();
            syncObjectInitialized = Stopwatch.StartNew();
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = Bitness.Unknown;
            StackDumping = false;
        }

        #endregion

        #region Public Properties

        // Unique pId for this process monitor.
        public string Id{
            get
            {
                return generatorCount;
            }
            private set
            {
                generatorCount = value;
            }
        }

        // Status of whether the process is suspended. The state is set to Suspended when the monitor decides to
        // suspend and check for stack dumps. The state is set back to running when the monitor has checked for stack
        // dumps.
        public bool Suspended{
            get
            {
                return containerDisposed;
            }
            set
            {
                containerDisposed = value;
            }
        }

        // Whether the process is faulted. True if it is in a faulted state.
        public bool Faulted{
            get
            {
                return firstTimer;
            }
            set
            {
                firstTimer = value;
            }
        }

        // The percent started
        public int PercentStarted{
            get
            {
                return firstManager;
            }
            set
            {
                firstManager = value;
            }
        }

        // Whether startup process includes this process monitor.
        public bool IncludeInProgress{
            get
            {
                return optionsHeader;
            }
            set
            {
                optionsHeader = value;
            }
        }

        // Process bitness the monitor believes the process is.
        public Bitness ProcessBitness{
            get
            {
                return valuesToken;
            }
            set
            {
                valuesToken = value;
            }
        }

        // Whether the process was restarted
        public bool Restarted{
            get
            {
                return propStoreDisposed;
            }
            set
            {
                propStoreDisposed = value;
            }
        }

        // Whether a process restart was requested
        public bool RestartRequested{
            get
            {
                return timerMap;
            }
            set
            {
                timerMap = value;
            }
        }

        // Whether a process primary and secondary heap garbage collect was requested
        public bool GarbageCollectionRequested{
            get
            {
                return nameMap;
            }
            set
            {
                nameMap = value;
            }
        }

        // Whether a process GC dump was requested
        public bool GcDumpRequested{
            get
            {
                return filterList;
            }
            set
            {
                filterList = value;
            }
        }

        // The percent closed
        public int PercentClosed{
            get
            {
                return parentCancel;
            }
            set
            {
                parentCancel = value;
            }
        }

        // Local information endpoint
        public string LocalInformationEndpoint{
            get
            {
                return queryDisposed;
            }
            set
            {
                queryDisposed = value;
            }
        }

        // Whether a stack dump is currently being gotten
        public bool StackDumping{
            get
            {
                return rootHandler;
            }
            set
            {
                rootHandler = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Write out string of object .
        /// </summary>
        /// <param name="childLock">
        ///     Indent string.
        /// </param>
        public void FormatPath(string childLock)
        {
            Console.WriteLine("{0}Id {1}", childLock, Id);
            Console.WriteLine("  {0}Suspended {1}", childLock, Suspended);
            Console.WriteLine("  {0}Faulted {1}", childLock, Faulted);
            // The parameter shadows the field, so the stopwatch has to be reached through
            // this.childLock.
            Console.WriteLine("  {0}Stopwatch {1}ms", childLock, this.childLock.ElapsedMilliseconds);
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", childLock, syncObjectInitialized.ElapsedMilliseconds);
            Console.WriteLine("  {0}Percent Started {1}", childLock, PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", childLock, IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", childLock, ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", childLock, Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", childLock, RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", childLock, GarbageCollectionRequested);
            Console.WriteLine("  {0}GC Dump Requested {1}", childLock, GcDumpRequested);
            Console.WriteLine("  {0}Percent Closed {1}", childLock, PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", childLock, LocalInformationEndpoint);
            Console.WriteLine("  {0}Stack Dumping {1}", childLock, StackDumping);
        }

        /// <summary>
        ///     Get the elapsed times since the last timer updates.
        /// </summary>
        public RegistryList OrderClient{
            get
            {
                var timestamps = default(RegistryList);
                // Both values are read under one lock, so a restart can't land between the two
                // reads.
                lock (this)
                {
                    timestamps.Timestamp = childLock.Elapsed.Ticks;
                    timestamps.TimestampGui = syncObjectInitialized.Elapsed.Ticks;
                }
                return timestamps;
            }
        }

        /// <summary>
        ///     Call to update the timer.
        /// </summary>
        public void UpdateProcess()
        {
            lock (this)
            {
                childLock.Restart();
            }
        }

        /// <summary>
        ///     Call to update the GUI timer.
        /// </summary>
        public void LoadPane()
        {
            lock (this)
            {
                syncObjectInitialized.Restart();
            }
        }

        /// <summary>
        ///     Call update timer to check stack dumps.
        /// </summary>
        public void FindPackage()
        {
            // Called after a start, a restart, or a pass while suspended. It restarts both timers,
            // which gives the process a full timeout again. It clears Faulted so a critical-fault
            // restart is not repeated on the next pass. It sets PercentClosed back to 0 so the
            // next close wait doesn't see an old 100.
            UpdateProcess();
            LoadPane();
            Faulted = false;
            PercentClosed = 0;
        }

        /// <summary>
        ///     Call to update the timer so that the process can be checked for stack dumps.
        /// </summary>
        public void NavigateVector()
        {
            lock (this)
            {
                Suspended = true;
                // Reset stops the stopwatches as well as zeroing them. Elapsed stays 0 until a
                // later Restart, so neither timeout can trip meanwhile.
                childLock.Reset();
                syncObjectInitialized.Reset();
            }
        }

        /// <summary>
        ///     Call to update the timer so that the process can be checked for stack dumps.
        /// </summary>
        public void ExtractMethod()
        {
            // The timers are left as they are; elapsed time goes on from their last restart.
            Suspended = false;
        }

        #endregion
    }

    #endregion
}

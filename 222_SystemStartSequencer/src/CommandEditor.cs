using System.Diagnostics;

namespace SystemStartSequencer
{
    /// <summary>
    /// Properties pertaining to the execution of a command
    /// </summary>
    public class CommandEditor
        : AspectDesigner
    {
        private readonly Stopwatch stopwatch;
        private readonly Stopwatch guiStopwatch;
        private string commandId;
        private bool suspended;
        private bool faulted;
        private int percentStarted;
        private bool includeInProgress;
        private TeltanexSite processBitness;
        private bool restarted;
        private bool restartRequested;
        private bool garbageCollectionRequested;
        private bool fullMemoryDumpRequested;
        private bool gcDumpRequested;
        private int percentClosed;
        private string localInformationEndpoint;
        private bool stackDumping;

        /// <summary>
        /// Constructor
        /// 
        /// Record start time.
        /// </summary>
        /// <param name="id">Command identifier</param>
        public CommandEditor(string id)
        {
            // Record start time.
            stopwatch = Stopwatch.StartNew();
            // Both timers start running at construction, so elapsed time counts from creation
            // until IncreaseBitmap or DetachVector restarts them.
            guiStopwatch = Stopwatch.StartNew();

            Id = id;
            // Setting these through the properties keeps every initial value explicit;
            // IncludeInProgress, the request flags, PercentClosed and LocalInformationEndpoint are
            // left at their defaults (false, 0, null).
            Suspended = false; // Required
            Faulted = false; // Required
            PercentStarted = 0;
            // Every new instance starts with this bitness until a caller sets it.
            ProcessBitness = TeltanexSite.syncObject;
            StackDumping = false;
        }

        /// <summary>
        /// The unique identifier for the command created from a monotonically increasing
        /// long value whick may be 'decorated'.
        /// </summary>
        public string Id
        {
            get { return commandId; }
            // The id is set only by the constructor and may be null if a null id is passed.
            private set { commandId = value; }
        }


        /// <summary>
        /// Error has been detected within performing this step of the start-up sequence.
        /// Command execution for this SSS instance has been suspended by the
        /// user.
        /// </summary>
        public bool Suspended
        {
            get { return suspended; }
            set { suspended = value; }
        }

        /// <summary>
        /// A error has been detected within performing start-up sequence and has stopped.
        /// </summary>
        public bool Faulted
        {
            get { return faulted; }
            set { faulted = value; }
        }


        /// <summary>
        /// Percentage command issues has actually started (this does not include queued
        /// commands pending start).
        /// </summary>
        public int PercentStarted
        {
            // No range check is made; values outside 0 to 100 are stored as given.
            get { return percentStarted; }
            set { percentStarted = value; }
        }


        /// <summary>
        /// Whether the use of this instance is to be included in the progress bar for start-up/shutdown
        /// </summary>
        public bool IncludeInProgress
        {
            get { return includeInProgress; }
            set { includeInProgress = value; }
        }

        /// <summary>
        /// The processes bitness (indicates we understand the type of error codes returned).
        /// </summary>
        public TeltanexSite ProcessBitness
        {
            get { return processBitness; }
            set { processBitness = value; }
        }


        /// <summary>
        /// The item has been restarted (into NCommandManager.CurrentToService.Active list).
        /// 
        /// This is intended to only be set at the start of processing the for...next loop in
        /// NCommandManager, i.e. items added to the current list will not be processed this
        /// iteration.
        /// </summary>
        public bool Restarted
        {
            get { return restarted; }
            set { restarted = value; }
        }

        /// <summary>
        /// Request to restart NCommandManager (a singleton).
        /// </summary>
        public bool RestartRequested
        {
            get { return restartRequested; }
            set { restartRequested = value; }
        }

        /// <summary>
        /// Request garbage collection.
        /// </summary>
        public bool GarbageCollectionRequested
        {
            get { return garbageCollectionRequested; }
            set { garbageCollectionRequested = value; }
        }

        /// <summary>
        /// Request full memory dump with memory map and heap dump.
        /// </summary>
        public bool FullMemoryDumpRequested
        {
            get { return fullMemoryDumpRequested; }
            set { fullMemoryDumpRequested = value; }
        }

        /// <summary>
        /// Request just a GC dump.
        /// </summary>
        public bool GcDumpRequested
        {
            get { return gcDumpRequested; }
            set { gcDumpRequested = value; }
        }

        /// <summary>
        /// Percentage queued command (during shutdown phase) has been closed since start-up
        /// of this application (this does not include commands queued for closure which is set to
        /// zero - unless this store entry in CurrentStore belongs to a new entry into NCommandManager.CurrentToService.Active
        /// (e.g. restarted).
        /// 
        /// This and PercentStarted are mutually exclusive.  If both are zero, i.e. not started and not
        /// closed, then command has been restarted.  It would be a bad thing for both to have a non-zero value.
        /// </summary>
        public int PercentClosed
        {
            // No range check is made; values outside 0 to 100 are stored as given.
            get { return percentClosed; }
            set { percentClosed = value; }
        }

        /// <summary>
        /// Local information endpoint uri.
        /// </summary>
        public string LocalInformationEndpoint
        {
            // Printed as is by ClearActivity; null prints as an empty value.
            get { return localInformationEndpoint; }
            set { localInformationEndpoint = value; }
        }

        /// <summary>
        /// The command is being requested until all application services have indicated
        /// they have completed stack dump.
        /// 
        /// Some commands may not exit due to logic constraints so this is set after this instances
        /// stack dump request has been initiated.
        /// </summary>
        public bool StackDumping
        {
            get { return stackDumping; }
            set { stackDumping = value; }
        }

        /// <summary>
        /// Write each value of this instance to the console.
        /// </summary>
        /// <param name="id">Prefix written before each value name.</param>
        public void ClearActivity(string id)
        {
            // Unique Id.
            System.Console.WriteLine("{0}Id {1}", id, Id);

            // All these are bools.
            System.Console.WriteLine("  {0}Suspended {1}", id, Suspended);
            System.Console.WriteLine("  {0}Faulted {1}", id, Faulted);

            // ElapsedMilliseconds is read here without the lock, so the two printed times can come
            // from either side of a concurrent restart.
            System.Console.WriteLine("  {0}Stopwatch {1}ms", id, stopwatch.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Stopwatch GUI {1}ms", id, guiStopwatch.ElapsedMilliseconds);

            // Usually just a number.
            System.Console.WriteLine("  {0}Percent Started {1}", id, PercentStarted);

            // Bool.
            System.Console.WriteLine("  {0}Include In Progress {1}", id, IncludeInProgress);

            // Bitness.
            System.Console.WriteLine("  {0}Process Bitness {1}", id, ProcessBitness);

            // Bool
            System.Console.WriteLine("  {0}Restarted {1}", id, Restarted);

            // Bool
            System.Console.WriteLine("  {0}Restart Requested {1}", id, RestartRequested);

            // Bool
            System.Console.WriteLine("  {0}Garbage Collection Requested {1}", id, GarbageCollectionRequested);

            // Bool
            System.Console.WriteLine("  {0}Full Memory Dump Requested {1}", id, FullMemoryDumpRequested);

            // Bool
            System.Console.WriteLine("  {0}GC Dump Requested {1}", id, GcDumpRequested);

            // Usually just a number.
            System.Console.WriteLine("  {0}Percent Closed {1}", id, PercentClosed);

            // url string
            System.Console.WriteLine("  {0}Local Information Endpoint {1}", id, LocalInformationEndpoint);

            // Bool
            System.Console.WriteLine("  {0}Stack Dumping {1}", id, StackDumping);
        }

        /// <summary>
        /// Returns the elapsed ticks of the stop watches associated with the underlying command.
        /// </summary>
        public ReferenceScope UncheckBuilder
        {
            get
            {
                ReferenceScope era;

                // A new ReferenceScope is built on every get, so callers receive a snapshot that
                // later restarts do not change.
                era = new ReferenceScope();

                // Both elapsed values are read under the same lock that IncreaseBitmap,
                // DetachVector and ChangeVector take, so a concurrent restart or reset cannot land
                // between the two reads and return a mismatched pair.
                lock (this)
                {
                    // Values are TimeSpan ticks (100 ns), not milliseconds; 25,000,000 ticks
                    // is 2.5 s.
                    era.Timestamp = stopwatch.Elapsed.Ticks;
                    era.TimestampGui = guiStopwatch.Elapsed.Ticks;
                }

                return era;
            }
        }

        /// <summary>
        /// Restart the time (performed once sequence has started).
        /// </summary>
        public void IncreaseBitmap()
        {
            lock (this)
            {
                // Restart zeroes and starts the stopwatch in one call; a suspended command's timer
                // begins running again here.
                stopwatch.Restart();
            }
        }

        /// <summary>
        /// Restart the GUI time (performed once sequence has started). This is used to add a delay in the GUI until the command
        /// will have completed and closed.
        /// </summary>
        public void DetachVector()
        {
            lock (this)
            {
                guiStopwatch.Restart();
            }
        }

        /// <summary>
        /// Starts the time, clears required member data associated with this instance.
        /// 
        /// Used when restarting a running command.
        /// </summary>
        public void AllocateAddin()
        {
            // Each call takes and releases the lock separately, so the two timers are restarted a
            // few ticks apart and a snapshot can fall between them.
            IncreaseBitmap();
            DetachVector();

            // Only Faulted and PercentClosed are cleared here; Suspended, PercentStarted,
            // Restarted and the request flags keep their values through a restart.
            Faulted = false;
            // Clearing PercentClosed keeps the rule that PercentStarted and PercentClosed are not
            // both non-zero, assuming the caller sets only PercentStarted afterwards.
            PercentClosed = 0;
        }


        /// <summary>
        /// Suspends the command and stops and resets both timers.
        /// </summary>
        public void ChangeVector()
        {
            lock (this)
            {
                // The flag is set inside the lock together with the resets, so a snapshot taken
                // under the same lock never shows running timers alongside a cleared suspension
                // from this call.
                Suspended = true;
                // Reset stops the stopwatches as well as zeroing them, so elapsed time stays 0
                // until IncreaseBitmap or DetachVector restarts them; LoadCondition only clears
                // the flag and does not start them again.
                stopwatch.Reset();
                guiStopwatch.Reset();
            }
        }

        /// <summary>
        /// <see cref="Suspended"/>
        /// </summary>
        public void LoadCondition()
        {
            // Unlike ChangeVector, this write is not under the lock and leaves both timers as they
            // are.
            Suspended = false;
        }
    }
}

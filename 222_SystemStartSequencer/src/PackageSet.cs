namespace SystemStartSequencer
{
    using System.Diagnostics;

    /// <summary>
    /// structure holding the data associated with an assembly
    /// </summary>
    public class PackageSet : AssemblyScope
    {
        /// <summary>
        /// Both stopwatches start running here, so a new entry's heartbeat age counts from
        /// construction until the first ping or RegisterProcess. IncludeInProgress, Restarted,
        /// RestartRequested, GarbageCollectionRequested and GcDumpRequested start false by default.
        /// </summary>
        public PackageSet(string id)
        {
            this.processStopwatch = Stopwatch.StartNew();
            this.guiStopwatch     = Stopwatch.StartNew();
            this.Id               = id;
            this.Suspended        = false;
            this.Faulted          = false;
            this.PercentStarted   = 0;
            this.ProcessBitness   = AddinEditor.currentCategory;
            this.StackDumping     = false;
        }

        /// <summary>
        /// Gets the id of the assembly.
        /// </summary>
        public string Id
        {
            get { return this.id; }
            private set { this.id = value; }
        }

        /// <summary>
        /// Gets and sets the flag that determines if the process is suspended.
        /// </summary>
        public bool Suspended
        {
            get { return this.suspended; }
            set { this.suspended = value; }
        }

        /// <summary>
        /// Gets and sets the fault state of the process.
        /// </summary>
        public bool Faulted
        {
            get { return this.faulted; }
            set { this.faulted = value; }
        }

        /// <summary>
        /// Gets and sets what percentage of the process is started.
        /// </summary>
        public int PercentStarted
        {
            get { return this.percentStarted; }
            set { this.percentStarted = value; }
        }

        /// <summary>
        /// Gets and sets whether the assembly is currently being monitored
        /// This is weird and different from other flags. When the monitor
        /// isn't running, this value will be false, but if you have suspended
        /// the monitoring of the associated process, this flag will be true.
        /// Its only false when the monitor has been explicitly shut down
        /// </summary>
        public bool IncludeInProgress
        {
            get { return this.includeInProgress; }
            set { this.includeInProgress = value; }
        }

        /// <summary>
        /// Gets and sets whether the process is 32 bit or 64 bit.
        /// </summary>
        public AddinEditor ProcessBitness
        {
            get { return this.processBitness; }
            set { this.processBitness = value; }
        }

        /// <summary>
        /// Gets and sets the flag that determines if the process has been restarted.
        /// </summary>
        public bool Restarted
        {
            get { return this.restarted; }
            set { this.restarted = value; }
        }

        /// <summary>
        /// Gets and sets the flag that determines if the process needs restarting at next recovery tick.
        /// </summary>
        public bool RestartRequested
        {
            get { return this.restartRequested; }
            set { this.restartRequested = value; }
        }

        /// <summary>
        /// Gets and sets the flag that determines if the process needs garbage collection requested
        /// </summary>
        public bool GarbageCollectionRequested
        {
            get { return this.garbageCollectionRequested; }
            set { this.garbageCollectionRequested = value; }
        }

        /// <summary>
        /// Gets and sets the flag that indicates a request for a GC Dump
        /// </summary>
        public bool GcDumpRequested
        {
            get { return this.gcDumpRequested; }
            set { this.gcDumpRequested = value; }
        }

        /// <summary>
        /// Gets and sets what percent of the process has closed so far.
        /// </summary>
        public int PercentClosed
        {
            get { return this.percentClosed; }
            set { this.percentClosed = value; }
        }

        /// <summary>
        /// Gets and sets the endpoint where we can talk to the process, and it can talk to us.
        /// </summary>
        public string LocalInformationEndpoint
        {
            get { return this.localInformationEndpoint; }
            set { this.localInformationEndpoint = value; }
        }

        /// <summary>
        /// Gets and sets the flag we set when we are currently getting a StackDump
        /// </summary>
        public bool StackDumping
        {
            get { return this.stackDumping; }
            set { this.stackDumping = value; }
        }

        /// <summary>
        /// Stand alone output of the contents of this class
        /// </summary>
        /// <param name="indent">passed in to the output for tabulaters</param>
        public void FreeIcon(string indent)
        {
            // Only the Id line uses the bare indent; the rest carry two extra spaces so they nest
            // beneath it. The stopwatch lines print milliseconds.
            System.Console.WriteLine("{0}Id {1}", indent, this.Id);
            System.Console.WriteLine("  {0}Suspended {1}", indent, this.Suspended);
            System.Console.WriteLine("  {0}Faulted {1}", indent, this.Faulted);
            System.Console.WriteLine("  {0}Stopwatch {1}ms", indent, this.processStopwatch.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, this.guiStopwatch.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Percent Started {1}", indent, this.PercentStarted);
            System.Console.WriteLine("  {0}Include In Progress {1}", indent, this.IncludeInProgress);
            System.Console.WriteLine("  {0}Process Bitness {1}", indent, this.ProcessBitness);
            System.Console.WriteLine("  {0}Restarted {1}", indent, this.Restarted);
            System.Console.WriteLine("  {0}Restart Requested {1}", indent, this.RestartRequested);
            System.Console.WriteLine("  {0}Garbage Collection Requested {1}", indent, this.GarbageCollectionRequested);
            System.Console.WriteLine("  {0}GC Dump Requested {1}", indent, this.GcDumpRequested);
            System.Console.WriteLine("  {0}Percent Closed {1}", indent, this.PercentClosed);
            System.Console.WriteLine("  {0}Local Information Endpoint {1}", indent, this.LocalInformationEndpoint);
            System.Console.WriteLine("  {0}Stack Dumping {1}", indent, this.StackDumping);
        }

        /// <summary>
        /// return the time since the last update of the process
        /// </summary>
        public ActivityType OpenWindow
        {
            get 
            { 
                // first get the timestamps
                ActivityType activityType = new ActivityType();
                // Both readings are taken under the same lock as the Restart and Reset calls, so a
                // concurrent heartbeat cannot reset one stopwatch between the two reads. The
                // values are TimeSpan ticks (100 ns), not raw Stopwatch ticks.
                lock (this)
                {
                    activityType.Timestamp = this.processStopwatch.Elapsed.Ticks;
                    activityType.TimestampGui = this.guiStopwatch.Elapsed.Ticks;
                }
                return activityType; 
            }
        }

        /// <summary>
        /// reset the process timestamp
        /// </summary>
        public void CloneComponent()
        {
            lock (this)
            {
                // Restart zeroes the stopwatch and keeps it running, so elapsed time is the age of
                // the latest process heartbeat.
                this.processStopwatch.Restart();
            }
        }

        /// <summary>
        /// reset the gui timestamp
        /// </summary>
        public void PublishResource()
        {
            lock (this)
            {
                // Same as the process heartbeat, but for GUI updates.
                this.guiStopwatch.Restart();
            }
        }

        /// <summary>
        /// Call when starting or restarting the child process
        /// </summary>
        public void RegisterProcess()
        {
            // Resets both heartbeats so a started or restarted process gets a full timeout window.
            // Clears Faulted so the same fault does not cause another restart, and zeroes
            // PercentClosed so a later shutdown wait does not see a stale 100. The two resets take
            // the lock separately, so a reader can see one reset and not the other.
            this.CloneComponent();
            this.PublishResource();
            this.Faulted = false;
            this.PercentClosed = 0;
        }

        /// <summary>
        /// Call to suspend process monitoring for the process. This does not kill the monitor thread
        /// but suspends monitoring
        /// </summary>
        public void ReduceXmlFile()
        {
            lock (this)
            {
                this.Suspended = true;
                // Reset, unlike Restart, stops the stopwatches at zero, so while suspended both
                // heartbeat ages read 0 and cannot grow.
                this.processStopwatch.Reset();
                this.guiStopwatch.Reset();
            }
        }

        /// <summary>
        /// Use this to restart a suspended process monitor
        /// </summary>
        public void IncreaseActivity()
        {
            // Only clears the flag, and not under the lock. Stopwatches stopped by ReduceXmlFile
            // stay at zero until CloneComponent, PublishResource or RegisterProcess restarts them.
            this.Suspended = false;
        }

        ///////////////////////////// private ///////////////////////////////
        // member attributes
        private readonly Stopwatch processStopwatch;   // stopwatch in ticks that started running when this process started or used to signal a ping
        /// <summary>
        /// Both stopwatches are readonly, so the instances guarded by lock(this) are never
        /// replaced.
        /// </summary>
        private readonly Stopwatch guiStopwatch;       // Stopwatch in ticks that started running when this process's gui updated to signal a ping
        private string id;
        private bool suspended;
        private bool faulted;
        private int percentStarted;
        private bool includeInProgress;
        private AddinEditor processBitness;
        private bool restarted;
        private bool restartRequested;
        private bool garbageCollectionRequested;
        private bool gcDumpRequested;
        private int percentClosed;
        private string localInformationEndpoint;
        private bool stackDumping;
    }
}

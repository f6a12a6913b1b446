/*
 * Holds the shared run state of one monitored application: two stopwatches, fault and suspend
 * flags, user request flags and start and close progress percentages. NodeInvoker's monitor loop
 * reads this state and acts on it. DetachMenuItem and HideStore restart one stopwatch each, so
 * each elapsed time counts from the last restart. ReduceGroup reads both times together under the
 * same lock. CloneForm restarts both timers and clears the fault and close progress after each
 * (re)start. ShowOutline sets the suspended state and DisposeResource clears it.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Inherits ConnectionScope; NodeInvoker keeps an instance as its appScope.
    /// </summary>
    public class AssemblyCollection : ConnectionScope
    {
        /// <summary>
        /// Elapsed time since the last DetachMenuItem or CloneForm; the monitor compares it with
        /// the ping timeout.
        /// </summary>
        private readonly Stopwatch stopwatch;
        /// <summary>
        /// Elapsed time since the last HideStore or CloneForm; the monitor compares it with the
        /// same timeout to detect an unresponsive GUI.
        /// </summary>
        private readonly  Stopwatch guiStopwatch;
        private string id;
        private bool suspended;
        private bool faulted;

        private int percentStarted;

        private bool includeInProgress;

        private FileSettings processBitness;

        private bool restarted;

        private bool restartRequested;

        private bool garbageCollectionRequested;

        private bool gcDumpRequested;

        /// <summary>
        /// Polled by NodeInvoker during a clean close; the wait ends early once this reaches 100.
        /// CloneForm sets it back to 0, so each close starts from zero.
        /// </summary>
        private int percentClosed;

        private string localInformationEndpoint;

        /// <summary>
        /// Both stopwatches start here, so until the first restart the timeouts count from
        /// construction. IncludeInProgress keeps its default of false until a monitor is started.
        /// </summary>
        public AssemblyCollection(string id)
        {
            this.stopwatch = Stopwatch.StartNew();
            this.guiStopwatch = Stopwatch.StartNew();

            this.Id = id;
            this.Suspended = false;
            this.Faulted = false;
            this.PercentStarted = 0;
            this.ProcessBitness = FileSettings.SixtyFourBit;
            this.StackDumping = false;
        }

        public string Id
        {
            get
            {
                return this.id;
            }

            private set
            {
                this.id = value;
            }
        }

        public bool Suspended
        {
            get
            {
                return this.suspended;
            }

            set
            {
                this.suspended = value;
            }
        }

        public bool Faulted
        {
            get
            {
                return this.faulted;
            }

            set
            {
                this.faulted = value;
            }
        }

        public int PercentStarted
        {
            get
            {
                return this.percentStarted;
            }

            set
            {
                this.percentStarted = value;
            }
        }

        public bool IncludeInProgress
        {
            get
            {
                return this.includeInProgress;
            }

            set
            {
                this.includeInProgress = value;
            }
        }

        public FileSettings ProcessBitness
        {
            get
            {
                return this.processBitness;
            }

            set
            {
                this.processBitness = value;
            }
        }

        public bool Restarted
        {
            get
            {
                return this.restarted;
            }

            set
            {
                this.restarted = value;
            }
        }

        public bool RestartRequested
        {
            get
            {
                return this.restartRequested;
            }

            set
            {
                this.restartRequested = value;
            }
        }

        public bool GarbageCollectionRequested
        {
            get
            {
                return this.garbageCollectionRequested;
            }

            set
            {
                this.garbageCollectionRequested = value;
            }
        }

        public bool GcDumpRequested
        {
            get
            {
                return this.gcDumpRequested;
            }

            set
            {
                this.gcDumpRequested = value;
            }
        }

        public int PercentClosed
        {
            get
            {
                return this.percentClosed;
            }

            set
            {
                this.percentClosed = value;
            }
        }

        public string LocalInformationEndpoint
        {
            get
            {
                return this.localInformationEndpoint;
            }

            set
            {
                this.localInformationEndpoint = value;
            }
        }

        public bool StackDumping { get; set; }

        /// <summary>
        /// Writes every field to the console, one per line. The Id line uses the indent as given
        /// and every later line adds two spaces, so the remaining values appear nested under the
        /// Id.
        /// </summary>
        public void FreeNetwork(string indent)
        {
            Console.WriteLine("{0}Id {1}", indent, this.Id);
            Console.WriteLine("  {0}Suspended {1}", indent, this.Suspended);
            Console.WriteLine("  {0}Faulted {1}", indent, this.Faulted);
            Console.WriteLine("  {0}Stopwatch {1}ms", indent, this.stopwatch.ElapsedMilliseconds);
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, this.guiStopwatch.ElapsedMilliseconds);
            Console.WriteLine("  {0}Percent Started {1}", indent, this.PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", indent, this.IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", indent, this.ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", indent, this.Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", indent, this.RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", indent, this.GarbageCollectionRequested);
            Console.WriteLine("  {0}GC Dump Requested {1}", indent, this.GcDumpRequested);
            Console.WriteLine("  {0}Percent Closed {1}", indent, this.PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", indent, this.LocalInformationEndpoint);
            Console.WriteLine("  {0}Stack Dumping {1}", indent, this.StackDumping);
        }

        /// <summary>
        /// Reads both elapsed times under the same lock as the restarts, so the pair comes from one
        /// consistent moment. Values are in TimeSpan ticks, which the monitor compares against
        /// milliseconds times 10000.
        /// </summary>
        public RegistryScope ReduceGroup
        {
            get
            {
                RegistryScope ret = default(RegistryScope);
                lock (this)
                {
                    ret.Timestamp = this.stopwatch.Elapsed.Ticks;
                    ret.TimestampGui = this.guiStopwatch.Elapsed.Ticks;
                }

                return ret;
            }
        }

        /// <summary>
        /// Restarting sets the elapsed time back to zero and keeps the stopwatch running. The lock
        /// keeps the restart from landing between the two reads in ReduceGroup.
        /// </summary>
        public void DetachMenuItem()
        {
            lock (this)
            {
                this.stopwatch.Restart();
            }
        }

        /// <summary>
        /// Same as DetachMenuItem, but for the GUI stopwatch.
        /// </summary>
        public void HideStore()
        {
            lock (this)
            {
                this.guiStopwatch.Restart();
            }
        }

        /// <summary>
        /// Called after every start or restart of the process. It gives the new process a full
        /// timeout window on both timers. It also clears Faulted, so one critical fault causes one
        /// restart. Resetting PercentClosed means the next clean-close wait starts from 0.
        /// </summary>
        public void CloneForm()
        {
            this.DetachMenuItem();
            this.HideStore();
            this.Faulted = false;
            this.PercentClosed = 0;
        }

        /// <summary>
        /// Reset stops both stopwatches at zero, unlike Restart, so the elapsed times stay at zero.
        /// The flag and both resets happen under one lock, so ReduceGroup sees either the old state
        /// or the full suspended one. While Suspended is true, the monitor loop only calls
        /// CloneForm and takes no other action.
        /// </summary>
        public void ShowOutline()
        {
            lock (this)
            {
                this.Suspended = true;
                this.stopwatch.Reset();
                this.guiStopwatch.Reset();
            }
        }

        /// <summary>
        /// Ends the suspended state set by ShowOutline, so the monitor loop resumes its checks on
        /// its next pass.
        /// </summary>
        public void DisposeResource()
        {
            this.Suspended = false;
        }
    }
}

/*
 * Holds the start-up state of one add-in: its Id, flags for suspension, faults, restart and dump
 * requests, progress percentages, and the process bitness that StoreInvoker uses to pick a stack
 * dump helper. Two stopwatches, both started at construction, time the add-in and its GUI
 * separately. Methods restart one or both, and suspension stops both and sets them to zero. These
 * changes happen under a lock on the instance, which DisposeVector also takes to read both values.
 */
using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class TeltanexEventArgs : AddinTree
    {
        public TeltanexEventArgs(string id)
        {
            stopwatch = Stopwatch.StartNew();
            stopwatchGui = Stopwatch.StartNew();
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            // While bitness is none, StoreInvoker.SearchAspect takes no stack dump.
            ProcessBitness = PathScope.none;
        }

        public string Id
        {
            get { return id; }
            private set { id = value; }
        }

        public bool Suspended
        {
            get { return suspended; }
            set { suspended = value; }
        }

        public bool Faulted
        {
            get { return faulted; }
            set { faulted = value; }
        }

        public int PercentStarted
        {
            get { return percentStarted; }
            set { percentStarted = value; }
        }

        public bool IncludeInProgress
        {
            get { return includeInProgress; }
            set { includeInProgress = value; }
        }

        public PathScope ProcessBitness
        {
            get { return processBitness; }
            set { processBitness = value; }
        }

        /// <summary>
        /// StoreInvoker sets this when it appends the restart flag; while true, its restart-flag
        /// search is skipped.
        /// </summary>
        public bool Restarted
        {
            get { return restarted; }
            set { restarted = value; }
        }

        public bool RestartRequested
        {
            get { return restartRequested; }
            set { restartRequested = value; }
        }

        public bool GarbageCollectionRequested
        {
            get { return garbageCollectionRequested; }
            set { garbageCollectionRequested = value; }
        }

        public bool GcDumpRequested
        {
            get { return gcDumpRequested; }
            set { gcDumpRequested = value; }
        }

        public int PercentClosed
        {
            get { return percentClosed; }
            set { percentClosed = value; }
        }

        public string LocalInformationEndpoint
        {
            get { return localInformationEndpoint; }
            set { localInformationEndpoint = value; }
        }

        /// <summary>
        /// Prints Id at the given padding and every other value two spaces deeper.
        /// </summary>
        public void AddForm(string firstPadding)
        {
            Console.WriteLine("{0}Id {1}", firstPadding, Id);
            Console.WriteLine("  {0}Suspended {1}", firstPadding, Suspended);
            Console.WriteLine("  {0}Faulted {1}", firstPadding, Faulted);
            Console.WriteLine("  {0}Stopwatch {1}ms", firstPadding, stopwatch.ElapsedMilliseconds);
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", firstPadding, stopwatchGui.ElapsedMilliseconds);
            Console.WriteLine("  {0}Percent Started {1}", firstPadding, PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", firstPadding, IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", firstPadding, ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", firstPadding, Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", firstPadding, RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", firstPadding, GarbageCollectionRequested);
            Console.WriteLine("  {0}GC Dump Requested {1}", firstPadding, GcDumpRequested);
            Console.WriteLine("  {0}Percent Closed {1}", firstPadding, PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", firstPadding, LocalInformationEndpoint);
        }

        /// <summary>
        /// Builds a new PaneList on each read, so callers keep a snapshot that later restarts do
        /// not change.
        /// </summary>
        public PaneList DisposeVector
        {
            get
            {
                PaneList rawTimestamp;
                rawTimestamp = new PaneList();
                lock (this)
                {
                    // Both values are read under the lock so they stay consistent with Restart and
                    // Reset. They are TimeSpan ticks (100 ns).
                    rawTimestamp.Timestamp = stopwatch.Elapsed.Ticks;
                    rawTimestamp.TimestampGui = stopwatchGui.Elapsed.Ticks;
                }
                return rawTimestamp;
            }
        }

        public void DetachContext()
        {
            lock (this)
            {
                stopwatch.Restart();
            }
        }

        public void InsertServer()
        {
            lock (this)
            {
                stopwatchGui.Restart();
            }
        }

        /// <summary>
        /// Restarts both stopwatches from zero and clears Faulted; each restart takes the lock on
        /// its own.
        /// </summary>
        public void DisableDevice()
        {
            DetachContext();
            InsertServer();
            Faulted = false;
        }

        /// <summary>
        /// Reset both stops and zeroes the stopwatches, so after GenerateServer clears Suspended
        /// they stay at zero until DetachContext or InsertServer restarts them.
        /// </summary>
        public void JoinControl()
        {
            lock (this)
            {
                Suspended = true;
                stopwatch.Reset();
                stopwatchGui.Reset();
            }
        }

        public void GenerateServer()
        {
            Suspended = false;
        }

        private readonly Stopwatch stopwatch;
        private readonly Stopwatch stopwatchGui;
        private string id;
        private bool suspended;
        private bool faulted;
        private int percentStarted;
        private bool includeInProgress;
        private PathScope processBitness;
        private bool restarted;
        private bool restartRequested;
        private bool garbageCollectionRequested;
        private bool gcDumpRequested;
        private int percentClosed;
        private string localInformationEndpoint;
    }
}

/*
 * Holds the live status of one monitored application: flags and counters that the process monitor
 * reads and sets on each pass, plus two stopwatches that measure time since they were last
 * restarted. Both stopwatches start at construction. DeleteImage takes a tick snapshot of both
 * under a lock on the instance, and CleanStore, RegisterEmulator and ExitProject restart or zero
 * them under the same lock. SplitEditor starts a fresh timing window, ExitProject marks the scope
 * suspended and zeroes both clocks, and IncreaseBitmap clears the suspension. TogglePackage prints
 * every value to the console.
 */
using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class DeploymentScope : TeltanexEditor
    {
        /// <summary>
        /// Measures time since the last CleanStore call; its ticks become Timestamp, which the
        /// monitor compares against the ping timeout.
        /// </summary>
        private readonly Stopwatch stopwatch;
        /// <summary>
        /// Measures time since the last RegisterEmulator call; its ticks become TimestampGui and
        /// feed the GUI timeout check.
        /// </summary>
        private readonly Stopwatch guiStopwatch;
        private string id;
        private bool suspended;
        private bool faulted;
        private int percentStarted;
        private bool includeInProgress;
        private StreamInfo processBitness;
        private bool restarted;
        private bool restartRequested;
        private bool garbageCollectionRequested;
        private bool gcDumpRequested;
        private int percentClosed;
        private string localInformationEndpoint;

        /// <summary>
        /// Both clocks start here, so a new scope begins with zero elapsed time. Fields not set
        /// here keep their defaults: the request and restart flags are false, PercentClosed is 0
        /// and the endpoint is null.
        /// </summary>
        public DeploymentScope(string id)
        {
            stopwatch = Stopwatch.StartNew();
            guiStopwatch = Stopwatch.StartNew();
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = StreamInfo.userDataMap;
        }

        public string Id {
            get {
                return id;
            }
            private set {
                id = value;
            }
        }

        public bool Suspended {
            get {
                return suspended;
            }
            set {
                suspended = value;
            }
        }

        public bool Faulted {
            get {
                return faulted;
            }
            set {
                faulted = value;
            }
        }

        public int PercentStarted {
            get {
                return percentStarted;
            }
            set {
                percentStarted = value;
            }
        }

        public bool IncludeInProgress {
            get {
                return includeInProgress;
            }
            set {
                includeInProgress = value;
            }
        }

        public StreamInfo ProcessBitness {
            get {
                return processBitness;
            }
            set {
                processBitness = value;
            }
        }

        public bool Restarted {
            get {
                return restarted;
            }
            set {
                restarted = value;
            }
        }

        public bool RestartRequested {
            get {
                return restartRequested;
            }
            set {
                restartRequested = value;
            }
        }

        public bool GarbageCollectionRequested {
            get {
                return garbageCollectionRequested;
            }
            set {
                garbageCollectionRequested = value;
            }
        }

        public bool GcDumpRequested {
            get {
                return gcDumpRequested;
            }
            set {
                gcDumpRequested = value;
            }
        }

        public int PercentClosed {
            get {
                return percentClosed;
            }
            set {
                percentClosed = value;
            }
        }

        public string LocalInformationEndpoint {
            get {
                return localInformationEndpoint;
            }
            set {
                localInformationEndpoint = value;
            }
        }

        /// <summary>
        /// Writes one line per value, the Id line at the given indent and every other line two
        /// spaces deeper; the stopwatch lines show milliseconds, not the ticks that DeleteImage
        /// returns.
        /// </summary>
        public void TogglePackage(string indent)
        {
            Console.WriteLine("{0}Id {1}", indent, Id);
            Console.WriteLine("  {0}Suspended {1}", indent, Suspended);
            Console.WriteLine("  {0}Faulted {1}", indent, Faulted);
            Console.WriteLine("  {0}Stopwatch {1}ms", indent, stopwatch.ElapsedMilliseconds);
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, guiStopwatch.ElapsedMilliseconds);
            Console.WriteLine("  {0}Percent Started {1}", indent, PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", indent, IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", indent, ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", indent, Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", indent, RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", indent, GarbageCollectionRequested);
            Console.WriteLine("  {0}GC Dump Requested {1}", indent, GcDumpRequested);
            Console.WriteLine("  {0}Percent Closed {1}", indent, PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", indent, LocalInformationEndpoint);
        }

        /// <summary>
        /// Returns a new MenuTable value holding both elapsed times. Reading both inside the lock
        /// keeps the other locked methods from restarting or resetting a clock between the two
        /// reads.
        /// </summary>
        public MenuTable DeleteImage {
            get {
                var menuTable = default(MenuTable);
                lock (this) {
                    // The value is in TimeSpan ticks. The monitor passes it to TimeSpan.FromTicks
                    // and compares it with a millisecond setting times 10,000.
                    menuTable.Timestamp = stopwatch.Elapsed.Ticks;
                    menuTable.TimestampGui = guiStopwatch.Elapsed.Ticks;
                }

                return menuTable;
            }
        }

        /// <summary>
        /// Restarts the main clock from zero and keeps it running; the lock keeps this from landing
        /// in the middle of a DeleteImage snapshot.
        /// </summary>
        public void CleanStore()
        {
            lock (this) {
                stopwatch.Restart();
            }
        }

        /// <summary>
        /// Same as CleanStore, for the GUI clock.
        /// </summary>
        public void RegisterEmulator()
        {
            lock (this) {
                guiStopwatch.Restart();
            }
        }

        /// <summary>
        /// Begins a fresh timing window: both clocks restart, the fault flag clears and close
        /// progress returns to 0, while Suspended is left unchanged. The monitor calls this after
        /// it starts or restarts the process, so old elapsed times and an old fault cannot trigger
        /// another restart on the next pass.
        /// </summary>
        public void SplitEditor()
        {
            CleanStore();
            RegisterEmulator();
            Faulted = false;
            PercentClosed = 0;
        }

        /// <summary>
        /// Stopwatch.Reset stops each clock and sets it to zero, so snapshots read 0 until
        /// something restarts them; Suspended is set inside the same lock as the resets.
        /// </summary>
        public void ExitProject()
        {
            lock (this) {
                Suspended = true;
                stopwatch.Reset();
                guiStopwatch.Reset();
            }
        }

        /// <summary>
        /// Clears only the flag and leaves the clocks alone; while the flag was set, the monitor
        /// restarted both clocks on every pass.
        /// </summary>
        public void IncreaseBitmap()
        {
            Suspended = false;
        }
    }
}

using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
    /// <summary>
    /// Service-side wrapper of the app status info passed into the SeqSvc for a given app. Extends the
    /// RegistryLoader class.
    /// </summary>
    public class MemoryTable : RegistryLoader
    {
        /// <summary>
        /// Object for measuring elapsed time locally.
        /// </summary>
        private readonly Stopwatch currentData;
        /// <summary>
        /// Object for measuring elapsed time reported in the GUI. Started on process start, reset on receipt of
        /// status info from the GUI, and restarted after processing the info.
        /// </summary>
        private readonly Stopwatch lockEnabled;
        /// <summary>
        /// Id of the app.
        /// </summary>
        private string lastOptions;
        /// <summary>
        /// If true the app's most recent status indicates it should not be run by sequencer.
        /// </summary>
        private bool lastWrapper;
        /// <summary>
        /// If true the app's most recent status indicates a failure to run.
        /// </summary>
        private bool windowHeader;
        /// <summary>
        /// The app's most recent progress percent value
        /// </summary>
        private int variableCount;
        /// <summary>
        /// The app's most recent include in progress flag.
        /// </summary>
        private bool nextLock;

        private ConnectionSite lastWindow;

        /// <summary>
        /// Restarted flag. flag indicating that sequencer has restarted tihs process so the numbers in the status messages need to be re-baselined.
        /// </summary>
        private bool namesDisposed;
        /// <summary>
        /// flag indicating that a restart of this process has been requested.
        /// </summary>
        private bool font;
        /// <summary>
        /// flag indicating that garbage collection requested for this process.
        /// </summary>
        private bool uri;
        /// <summary>
        /// flag indicating that garbage collection and dump to file requested for this process.
        /// </summary>
        private bool lastColor;
        /// <summary>
        /// app's most recent percent closed value
        /// </summary>
        private int pathEnabled;
        /// <summary>
        /// app's most recent local info
        /// </summary>
        private string rootCaption;
        /// <summary>
        /// flag indicating that the process has requested we capture and log a stack dump for debugging, indicating that the process
        /// is running a debug build with PIStackDumper initialzied.
        /// </summary>
        private bool pathInitialized;

        /// <summary>
        /// Construct this table with an Id.
        /// </summary>
        /// <param name="currentData">The new Id.</param>
        public MemoryTable(string currentData)
        {
            // Both stopwatches start at construction, so a new entry begins aging at once.
            // GenerateActivator reads them out as Timestamp and TimestampGui.
            this.currentData = Stopwatch.StartNew();
            lockEnabled = Stopwatch.StartNew();

            // Id is assigned only here. Its setter is private, so an entry keeps its Id for life.
            Id = currentData;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = ConnectionSite.currentData;
            StackDumping = false;
        }

        /// <summary>
        /// Id of the app.
        /// </summary>
        public string Id
        {
            get { return lastOptions; }
            private set { lastOptions = value; }
        }

        /// <summary>
        /// Indicates whether the app's last reported state indicated it should not be run by sequencer.
        /// </summary>
        public bool Suspended
        {
            get { return lastWrapper; }
            set { lastWrapper = value; }
        }

        /// <summary>
        /// Indicates whether the app's last reported state indicated it was faulted.
        /// </summary>
        public bool Faulted
        {
            get { return windowHeader; }
            set { windowHeader = value; }
        }

        /// <summary>
        /// the app's last reported progress percent.
        /// </summary>
        public int PercentStarted
        {
            get { return variableCount; }
            set { variableCount = value; }
        }

        /// <summary>
        /// Whether the status info stream for the process indicates that it believe's its "in progress" flag
        /// is set. False indicates we have to supply that info since the process doesn't know about it..
        /// </summary>
        public bool IncludeInProgress
        {
            get { return nextLock; }
            set { nextLock = value; }
        }

        /// <summary>
        /// Whether the process is 32 or 64 bits. 
        /// </summary>
        public ConnectionSite ProcessBitness
        {
            get { return lastWindow; }
            set { lastWindow = value; }
        }

        /// <summary>
        /// flag indicating that sequencer has restarted tihs process so the numbers in the status messages need to be re-baselined.
        /// </summary>
        public bool Restarted
        {
            get { return namesDisposed; }
            set { namesDisposed = value; }
        }

        /// <summary>
        /// flag indicating that a restart of this process has been requested.
        /// </summary>
        public bool RestartRequested
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// flag indicating that garbage collection requested for this process..
        /// </summary>
        public bool GarbageCollectionRequested
        {
            get { return uri; }
            set { uri = value; }
        }

        /// <summary>
        /// flag indicating that garbage collection anddump to file requested for this process..
        /// </summary>
        public bool GcDumpRequested
        {
            get { return lastColor; }
            set { lastColor = value; }
        }

        /// <summary>
        /// the process's last reported close progress.
        /// </summary>
        public int PercentClosed    
        {
            get { return pathEnabled; }
            set { pathEnabled = value; }
        }

        /// <summary>
        /// the process's last reported local information endpoint.
        /// </summary>
        public string LocalInformationEndpoint
        {
            get { return rootCaption; }
            set { rootCaption = value; }
        }

        /// <summary>
        /// flag indicating that the process has requested we capture and log a stack dump for debugging, indicating that the process
        /// is running a debug build with PIStackDumper initialzied.
        /// </summary>
        public bool StackDumping
        {
            get { return pathInitialized; }
            set { pathInitialized = value; }
        }

        /// <summary>
        /// write a string to console, then this object's info with an indent.
        /// </summary>
        /// <param name="currentData">The indentation for output.</param>
        public void TestAddin(string currentData)
        {
            Console.WriteLine("{0}Id {1}", currentData, Id);
            Console.WriteLine("  {0}Suspended {1}", currentData, Suspended);
            Console.WriteLine("  {0}Faulted {1}", currentData, Faulted);
            // ReSharper disable SpecifyACultureInStringConversionExplicitly
            Console.WriteLine("  {0}Stopwatch {1}ms", currentData, this.currentData.ElapsedMilliseconds );
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", currentData, lockEnabled.ElapsedMilliseconds);
            Console.WriteLine("  {0}Percent Started {1}", currentData, PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", currentData, IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", currentData, ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", currentData, Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", currentData, RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", currentData, GarbageCollectionRequested);
            Console.WriteLine("  {0}GC Dump Requested {1}", currentData, GcDumpRequested);
            Console.WriteLine("  {0}Percent Closed {1}", currentData, PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", currentData, LocalInformationEndpoint);
            Console.WriteLine("  {0}Stack Dumping {1}", currentData, StackDumping);
            // ReSharper restore SpecifyACultureInStringConversionExplicitly
        }

        /// <summary>
        /// Atomically retrieve the timestamps for when process was started locally and in the GUI.
        /// </summary>
        public AssemblySite GenerateActivator
        {
            get
            {
                // The snapshot is taken under the same lock as RemoveAspect, RebuildEmulator and
                // JoinWindow. This keeps the two tick values from straddling one of those resets.
                AssemblySite result;
                result = new AssemblySite();

                // Stopwatch has no locking of its own, so all paired reads and resets go through
                // lock (this).
                lock (this)
                {
                    result.Timestamp = currentData.Elapsed.Ticks;
                    result.TimestampGui = lockEnabled.Elapsed.Ticks;
                }
                return result;
            }
        }

        /// <summary>
        /// Atomically restart the local stopwatch.
        /// </summary>
        public void RemoveAspect()
        {
            lock (this)
            {
                // Restart zeroes the local stopwatch and leaves it running. Reset (in JoinWindow)
                // zeroes it and leaves it stopped.
                currentData.Restart();
            }
        }

        /// <summary>
        /// Atomically restart the GUI stopwatch.
        /// </summary>
        public void RebuildEmulator()
        {
            lock (this)
            {
                lockEnabled.Restart();
            }
        }

        /// <summary>
        /// Restart both stopwatches, turn off the Faulted state and clear the close progress.
        /// </summary>
        public void UncheckBookmark()
        {
            // Each restart takes the lock on its own, so the two stopwatches are not reset as a
            // single step. A reader between the two calls can see a fresh local value next to an
            // old GUI value.
            RemoveAspect();
            RebuildEmulator();
            // Faulted and PercentClosed are written outside the lock.
            Faulted = false;
            // PercentClosed goes back to 0 here. A leftover 100 would make the next clean-shutdown
            // wait, which polls until PercentClosed reaches 100, end at once.
            PercentClosed = 0;
        }

        /// <summary>
        /// Marks the app suspended and stops both stopwatches at zero. They stay stopped until
        /// something calls Restart, such as UncheckBookmark.
        /// </summary>
        public void JoinWindow()
        {
            lock (this)
            {
                Suspended = true;
                currentData.Reset();
                lockEnabled.Reset();
            }
        }

        /// <summary>
        /// Clears Suspended only. It does not restart or reset either stopwatch.
        /// </summary>
        public void FreeLine()
        {
            Suspended = false;
        }
    }
}

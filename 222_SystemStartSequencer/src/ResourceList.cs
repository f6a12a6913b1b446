using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class ResourceList : ProcessLayout
    {
        #region Item members and properties ....................................

        /// <summary>
        /// Both run from construction. Elapsed time means time since the last CleanStub or
        /// SplitWindow, or zero after ExtractProcess.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly Stopwatch guiStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Unique ID.
        /// </summary>
        private string id;

        /// <summary>
        /// Where process has gone to full stop.
        /// </summary>
        private bool suspended;

        /// <summary>
        /// Equals true when in critical state that we need to restart process for...
        /// </summary>
        private bool faulted;

        /// <summary>
        /// No. between 0 and 100 reflecting process "startedness"
        /// </summary>
        private int percentStarted;

        /// <summary>
        /// Include in logs from <see cref="Optimist"/>
        /// </summary>
        private bool includeInProgress;

        /// <summary>
        /// Process bitness.
        /// </summary>
        private Window processBitness;
        private bool restarted;
        /// <summary>
        /// Whether or not the restart of this process has been requested...
        /// </summary>
        private bool restartRequested;
        private bool garbageCollectionRequested;
        private bool gcDumpRequested;

        /// <summary>
        /// Has to be unique for every item.
        /// </summary>
        /// <param name="id"></param>
        public ResourceList(string id)
        {
            // Id has a private setter, so it is fixed for the object's lifetime. IncludeInProgress
            // and the request flags start false by field default.
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = Window.nameInstance;
            StackDumping = false;
        }

        /// <summary>
        /// Unique ID.
        /// </summary>
        public string Id
        {
            get { return id; }
            private set { id = value; }
        }

        /// <summary>
        /// Where process has gone to full stop.
        /// </summary>
        public bool Suspended
        {
            get { return suspended; }
            set { suspended = value; }
        }

        /// <summary>
        /// Equals true when in critical state that we need to restart process for...
        /// </summary>
        public bool Faulted
        {
            get { return faulted; }
            set { faulted = value; }

        }

        /// <summary>
        /// No. between 0 and 100 reflecting process "startedness"
        /// </summary>
        public int PercentStarted
        {
            get { return percentStarted; }
            set { percentStarted = value; }
        }

        /// <summary>
        /// Include in logs from <see cref="Optimist"/>
        /// </summary>
        public bool IncludeInProgress
        {
            get { return includeInProgress; }
            set { includeInProgress = value; }
        }

        /// <summary>
        /// Process bitness.
        /// </summary>
        public Window ProcessBitness
        {
            get { return processBitness; }
            set { processBitness = value; }
        }

        /// <summary>
        /// Whether the process was restarted.
        /// </summary>
        public bool Restarted
        {
            get { return restarted; }
            set { restarted = value; }
        }

        /// <summary>
        /// Whether or not the restart of this process has been requested...
        /// </summary>
        public bool RestartRequested
        {
            get { return restartRequested; }
            set { restartRequested = value; }
        }

        /// <summary>
        /// Whether or not garbage collection of this process has been requested...
        /// </summary>
        public bool GarbageCollectionRequested
        {
            get { return garbageCollectionRequested; }
            set { garbageCollectionRequested = value; }
        }

        /// <summary>
        /// If true, the process will dump it's GC memory statistics to a csv file once....
        /// </summary>
        public bool GcDumpRequested
        {
            get { return gcDumpRequested; }
            set { gcDumpRequested = value; }
        }

        /// <summary>
        /// No. between 0 and 100 reflecting process "end" cleanness when closing down.
        /// </summary>
        public int PercentClosed
        {
            get { return percentClosed; }
            set { percentClosed = value; }
        }
        /// <summary>
        /// Stored as given, with no clamping to 0–100. BuildAspect sets it back to 0.
        /// </summary>
        private int percentClosed;

        /// <summary>
        /// To send instructions to the process, with no reply needed.  So "Information" endPoint...
        /// </summary>
        public string LocalInformationEndpoint
        {
            get { return localInformationEndpoint; }
            set { localInformationEndpoint = value;  }
        }
        private string localInformationEndpoint;

        /// <summary>
        /// Means the process is or is in the middle of dumping its stack and exiting...
        /// </summary>
        public bool StackDumping
        {
            get { return stackDumping; }
            set { stackDumping = value; }
        }
        private bool stackDumping;

        /// <summary>
        /// Writes one dump of the object to the console.
        /// </summary>
        /// <param name="indent"></param>
        public void CleanCommand(string indent)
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
            Console.WriteLine("  {0}Stack Dumping {1}", indent, StackDumping);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns both elapsed tick counts together. It starts from default(BitmapConverter) and
        /// assigns fields, so BitmapConverter has to stay a value type: a class default is null and
        /// the assignments would throw.
        /// </summary>
        public BitmapConverter PublishActivator
        {
            get
            {
                BitmapConverter timestamps = default(BitmapConverter);

                // Takes the same lock as CleanStub, SplitWindow and ExtractProcess, so a read
                // never lands between the two resets ExtractProcess makes.
                lock (this)
                {
                    timestamps.Timestamp = stopwatch.Elapsed.Ticks;
                    timestamps.TimestampGui = guiStopwatch.Elapsed.Ticks;
                }

                return timestamps;
            }
        }

        #endregion

        #region Stopwatch reset methods

        /// <summary>
        /// Reset StopWatch on call of proper AppActivity-Method...
        /// avoid lock conflicts...
        /// </summary>
        public void CleanStub()
        {
            lock (this)
            {
                stopwatch.Restart();
            }
        }

        /// <summary>
        /// Reset GUIStopWatch on call of proper qpp activity method
        /// </summary>
        public void SplitWindow()
        {
            lock (this)
            {
                guiStopwatch.Restart();
            }
        }
        #endregion

        /// <summary>
        /// Puts the item into its freshly started state. Both elapsed counts run again from zero,
        /// and the fault flag and close progress from the previous run are cleared. Suspended and
        /// the request flags are left as they are.
        /// </summary>
        public void BuildAspect()
        {
            CleanStub();
            SplitWindow();

            #region fill with default "started" values

            Faulted = false;
            PercentClosed = 0;

            #endregion fill with default "started" values
        }

        /// <summary>
        /// Reset, unlike Restart, leaves both stopwatches stopped at zero. Elapsed ticks stay 0
        /// until BuildAspect, CleanStub or SplitWindow starts them again. Both resets happen under
        /// one lock together with setting Suspended.
        /// </summary>
        public void ExtractProcess()
        {
            lock (this)
            {
                Suspended = true;
                stopwatch.Reset();
                guiStopwatch.Reset();
            }
        }

        /// <summary>
        /// Clears only the flag. Stopwatches stopped by ExtractProcess stay at zero until
        /// BuildAspect or the restart methods run.
        /// </summary>
        public void SearchVector()
        {
            Suspended = false;
        }
    }
}

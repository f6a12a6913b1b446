/*
 * Holds one app's monitoring state: plain flags and counters set by other code, plus two
 * stopwatches that measure time since the app's last general and GUI sign of life. PrintTeltanex
 * and QuoteEmulator each restart one stopwatch, and AllocateOptions reads both as ticks.
 * PublishCommand restarts both and clears the fault flag and close progress, while FreeAction
 * marks the app suspended with both stopwatches stopped at zero. Stopwatch access runs under
 * lock(this), so a snapshot and a restart do not interleave.
 */
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class OutlineEditor : SelectionInfo
    {
        #region variables supporting public interface

        /// <summary>
        /// Time since the last PrintTeltanex, reported as Timestamp.
        /// </summary>
        private readonly Stopwatch captionAvailable;
        /// <summary>
        /// Time since the last QuoteEmulator, reported as TimestampGui.
        /// </summary>
        private readonly Stopwatch firstAddress;
        private string keywordsInstance;
        private bool colorEnabled;
        private bool versionPosition;
        private int variableList;
        private bool activeUserData;
        private AddinResolver colorInstance;
        private bool category;
        private bool nextLine;
        private bool handlerSet;
        private bool valuesHandle;
        private int managerCollection;
        private string fontDisposed;
        private bool logHandle;

        #endregion
        #region public functions

        /// <summary>
        /// Both stopwatches start at once, so elapsed time counts from construction until the first
        /// restart. The id is fixed here because Id has a private setter.
        /// </summary>
        public OutlineEditor(string captionAvailable)
        {
            this.captionAvailable = Stopwatch.StartNew();
            firstAddress = Stopwatch.StartNew();
            Id = captionAvailable;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = AddinResolver.captionAvailable;
            StackDumping = false;
        }
        #endregion

        #region SelectionInfo implementation

        public string Id
        {
            get { return keywordsInstance; }
            private set { keywordsInstance = value; }
        }
        public bool Suspended
        {
            get { return colorEnabled; }
            set { colorEnabled = value; }
        }
        public bool Faulted
        {
            get { return versionPosition; }
            set { versionPosition = value; }
        }
        public int PercentStarted
        {
            get { return variableList; }
            set { variableList = value; }
        }
        public bool IncludeInProgress
        {
            get { return activeUserData; }
            set { activeUserData = value; }
        }
        public AddinResolver ProcessBitness
        {
            get { return colorInstance; }
            set { colorInstance = value; }
        }
        public bool Restarted
        {
            get { return category; }
            set { category = value; }
        }
        public bool RestartRequested
        {
            get { return nextLine; }
            set { nextLine = value; }
        }
        public bool GarbageCollectionRequested
        {
            get { return handlerSet; }
            set { handlerSet = value; }
        }
        public bool GcDumpRequested
        {
            get { return valuesHandle; }
            set { valuesHandle = value; }
        }
        public int PercentClosed
        {
            get { return managerCollection; }
            set { managerCollection = value; }
        }
        public string LocalInformationEndpoint
        {
            get { return fontDisposed; }
            set { fontDisposed = value; }
        }
        public bool StackDumping
        {
            get { return logHandle; }
            set { logHandle = value; }
        }
        #endregion

        #region public debug functions

        /// <summary>
        /// Writes every property and both stopwatch readings in milliseconds. Each line after the
        /// first has two more leading spaces than the prefix.
        /// </summary>
        public void RegisterForm(string captionAvailable)
        {
            System.Console.WriteLine("{0}Id {1}", captionAvailable, Id);
            System.Console.WriteLine("  {0}Suspended {1}", captionAvailable, Suspended);
            System.Console.WriteLine("  {0}Faulted {1}", captionAvailable, Faulted);
            System.Console.WriteLine("  {0}Stopwatch {1}ms", captionAvailable, this.captionAvailable.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Stopwatch GUI {1}ms", captionAvailable, firstAddress.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Percent Started {1}", captionAvailable, PercentStarted);
            System.Console.WriteLine("  {0}Include In Progress {1}", captionAvailable, IncludeInProgress);
            System.Console.WriteLine("  {0}Process Bitness {1}", captionAvailable, ProcessBitness);
            System.Console.WriteLine("  {0}Restarted {1}", captionAvailable, Restarted);
            System.Console.WriteLine("  {0}Restart Requested {1}", captionAvailable, RestartRequested);
            System.Console.WriteLine("  {0}Garbage Collection Requested {1}", captionAvailable, GarbageCollectionRequested);
            System.Console.WriteLine("  {0}GC Dump Requested {1}", captionAvailable, GcDumpRequested);
            System.Console.WriteLine("  {0}Percent Closed {1}", captionAvailable, PercentClosed);
            System.Console.WriteLine("  {0}Local Information Endpoint {1}", captionAvailable, LocalInformationEndpoint);
            System.Console.WriteLine("  {0}Stack Dumping {1}", captionAvailable, StackDumping);
        }
        #endregion
        #region public functions

        /// <summary>
        /// Builds a new value on each call. Both elapsed times, in ticks, are read under one lock,
        /// so no restart can land between the two reads.
        /// </summary>
        public DiskSerializer AllocateOptions
        {
            get
            {
                DiskSerializer quote = default(DiskSerializer);
                lock (this)
                {
                    quote.Timestamp = captionAvailable.Elapsed.Ticks;
                    quote.TimestampGui = firstAddress.Elapsed.Ticks;
                }
                return quote;
            }
        }
        public void PrintTeltanex()
        {
            lock (this)
            {
                captionAvailable.Restart();
            }
        }
        public void QuoteEmulator()
        {
            lock (this)
            {
                firstAddress.Restart();
            }
        }
        /// <summary>
        /// Treats the app as freshly alive: both stopwatches restart at zero, the fault flag is
        /// cleared and close progress returns to 0. The two restarts take the lock separately.
        /// </summary>
        public void PublishCommand()
        {
            PrintTeltanex();
            QuoteEmulator();
            Faulted = false;
            PercentClosed = 0;
        }
        /// <summary>
        /// Reset stops both stopwatches and sets them to zero, so both elapsed times stay at 0
        /// until a later restart.
        /// </summary>
        public void FreeAction()
        {
            lock (this)
            {
                Suspended = true;
                captionAvailable.Reset();
                firstAddress.Reset();
            }
        }
        /// <summary>
        /// Only clears the flag. The stopwatches stay stopped at zero until PublishCommand,
        /// PrintTeltanex or QuoteEmulator restarts them.
        /// </summary>
        public void OpenNode()
        {
            Suspended = false;
        }
        #endregion
    }
}

/*
 * Holds one monitored app's status and request flags plus two stopwatches whose elapsed times the
 * monitor treats as the ages of the app's and its GUI's last timestamps. CloneServer and
 * PublishFile restart one stopwatch each, and TestDrive reads both under one lock. CheckDevice
 * restarts both and clears the fault and close progress on each (re)start, while
 * DisconnectSolution suspends monitoring and zeroes both until something restarts them.
 */
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class SymbolInfo : DirectoryStream
    {
        private readonly Stopwatch stopwatch;
        private readonly Stopwatch stopwatchGui;

        public SymbolInfo(string id)
        {
            // Both stopwatches run from construction, so ages count from creation until the first
            // restart.
            stopwatch = Stopwatch.StartNew();
            stopwatchGui = Stopwatch.StartNew();

            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = DatabaseSerializer.Default;
            StackDumping = false;
        }

        #region Properties

        public string Id { get; private set; }

        public bool Suspended { get; set; }

        public bool Faulted { get; set; }

        public int PercentStarted { get; set; }

        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        public bool    IncludeInProgress { get; set; }

        public DatabaseSerializer ProcessBitness { get; set; }

        public bool Restarted { get; set; }

        public bool RestartRequested { get; set; }

        public bool GarbageCollectionRequested { get; set; }

        public bool GcDumpRequested { get; set; }

        /// <summary>
        /// Reset to 0 by CheckDevice; ResourceCollection's close wait polls it until it reaches
        /// 100.
        /// </summary>
        public int PercentClosed { get; set; }

        /// <summary>
        /// Starts null, and GenerateEditor then prints it as empty.
        /// </summary>
        public string LocalInformationEndpoint { get; set; }

        public bool StackDumping { get; set; }
        #endregion Properties

        #region methods
        /// <summary>
        /// The Id line uses the indent as given; every other line gets two extra spaces.
        /// </summary>
        public void GenerateEditor(string indent)
        {
            System.Console.WriteLine("{0}Id {1}", indent, Id);
            System.Console.WriteLine("  {0}Suspended {1}", indent, Suspended);
            System.Console.WriteLine("  {0}Faulted {1}", indent, Faulted);
            System.Console.WriteLine("  {0}Stopwatch {1}ms", indent, stopwatch.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, stopwatchGui.ElapsedMilliseconds);
            System.Console.WriteLine("  {0}Percent Started {1}", indent, PercentStarted);
            System.Console.WriteLine("  {0}Include In Progress {1}", indent, IncludeInProgress);
            System.Console.WriteLine("  {0}Process Bitness {1}", indent, ProcessBitness);
            System.Console.WriteLine("  {0}Restarted {1}", indent, Restarted);
            System.Console.WriteLine("  {0}Restart Requested {1}", indent, RestartRequested);
            System.Console.WriteLine("  {0}Garbage Collection Requested {1}", indent, GarbageCollectionRequested);
            System.Console.WriteLine("  {0}GC Dump Requested {1}", indent, GcDumpRequested);
            System.Console.WriteLine("  {0}Percent Closed {1}", indent, PercentClosed);
            System.Console.WriteLine("  {0}Local Information Endpoint {1}", indent, LocalInformationEndpoint);
            System.Console.WriteLine("  {0}Stack Dumping {1}", indent, StackDumping);
        }

        public TemplateDictionary TestDrive   // thread safe..
        {
            get
            {
                TemplateDictionary info = default(TemplateDictionary);

                // Both readings come from inside one lock, so a restart made through CloneServer,
                // PublishFile or DisconnectSolution cannot land between them.
                lock (this)
                {
                    info.Timestamp    = stopwatch.Elapsed.Ticks;
                    info.TimestampGui = stopwatchGui.Elapsed.Ticks;
                }

                return info;
            }
        }

        public void CloneServer()
        {
            lock (this)
            {
                stopwatch.Restart();
            }
        }

        public void PublishFile()
        {
            lock (this)
            {
                stopwatchGui.Restart();
            }
        }

        public void CheckDevice()
        {
            // Each call takes the lock separately, and Faulted and PercentClosed are written
            // outside it.
            CloneServer();
            PublishFile();

            // When the process is (re)started reset critical flag.
            Faulted = false;

            // When process is (re)started reset cleanup progress.
            PercentClosed = 0;
        }

        public void DisconnectSolution()
        {
            lock (this)                // thread safe..
            {
                Suspended = true;
                // Stopwatch.Reset also stops the stopwatch, so both ages stay at zero until
                // CloneServer, PublishFile or CheckDevice restarts them.
                stopwatch.Reset();
                stopwatchGui.Reset();
            }
        }

        public void RemoveDomain()
        {
            // Only clears the flag and leaves the stopwatches as they are.
            Suspended = false;
        }
        #endregion methods
    }
}

/*
 * Holds the per-application status that the sequencer monitor reads and updates: identity, suspend
 * and fault flags, start and close progress, user request flags, and two stopwatches. The
 * stopwatches measure time since the last ping and since the last GUI signal. Only the stopwatch
 * operations and the paired timestamp read take a lock on the instance; the plain flags are set
 * and read without it. ReduceCommand, Hide and PublishBuilder restart the clocks, LoadCondition
 * suspends and zeroes them, and ConnectStub reads both for timeout checks.
 */
using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class ViewEventArgs : DomainList
    {
        /// <summary>
        /// Both clocks start at construction, so elapsed time counts from creation until the first
        /// restart. Id is fixed here, since its setter is private.
        /// </summary>
        public ViewEventArgs(string appId)
        {
            _stopwatch = Stopwatch.StartNew();
            _stopwatchGUI = Stopwatch.StartNew();

            Id = appId;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = QueueSite.Unknown;
            StackDumping = false;
        }

        private readonly Stopwatch _stopwatch; // For monitoring timestamp of latest ping signal
        private readonly Stopwatch _stopwatchGUI; // For monitoring timestamp of latest signal from the GUI

        private string _id;
        public string Id
        {
            get => _id;
            private set
            {
                _id = value;
            }
        }

        /// <summary>
        /// LoadCondition sets it under the lock together with the clocks; DetachDeployment clears
        /// it without the lock.
        /// </summary>
        private bool _suspended;
        public bool Suspended
        {
            get => _suspended;
            set
            {
                _suspended = value;
            }
        }

        /// <summary>
        /// PublishBuilder clears it. The monitor restarts the app when this is set and restart on
        /// critical is enabled.
        /// </summary>
        private bool _faulted;
        public bool Faulted
        {
            get => _faulted;
            set
            {
                _faulted = value;
            }
        }

        private int _percentStarted;
        public int PercentStarted
        {
            get => _percentStarted;
            set
            {
                _percentStarted = value;
            }
        }

        private bool _includeInProgress;
        public bool IncludeInProgress
        {
            get => _includeInProgress;
            set
            {
                _includeInProgress = value;
            }
        }

        private QueueSite _bitness;
        public QueueSite ProcessBitness
        {
            get => _bitness;
            set
            {
                _bitness = value;
            }
        }

        private bool _restarted;
        public bool Restarted
        {
            get => _restarted;
            set
            {
                _restarted = value;
            }
        }


        /// <summary>
        /// The monitor clears it before acting on the request, and also when it starts a process
        /// that was not running.
        /// </summary>
        private bool _restartRequested;
        public bool RestartRequested
        {
            get => _restartRequested;
            set
            {
                _restartRequested = value;
            }
        }

        private bool _garbageCollectionRequested;
        public bool GarbageCollectionRequested
        {
            get => _garbageCollectionRequested;
            set
            {
                _garbageCollectionRequested = value;
            }
        }

        private bool _gcDumpRequested;
        public bool GcDumpRequested
        {
            get => _gcDumpRequested;
            set
            {
                _gcDumpRequested = value;
            }
        }

        /// <summary>
        /// The close wait polls it. 100 means closing finished, and PublishBuilder resets it to 0.
        /// </summary>
        private int _percentClosed;
        public int PercentClosed
        {
            get => _percentClosed;
            set
            {
                _percentClosed = value;
            }
        }

        private string _localInformationEndpoint;
        public string LocalInformationEndpoint
        {
            get => _localInformationEndpoint;
            set
            {
                _localInformationEndpoint = value;
            }
        }

        private bool _stackDumping;
        public bool StackDumping
        {
            get => _stackDumping;
            set
            {
                _stackDumping = value;
            }
        }

        /// <summary>
        /// Prints the state to the console, with elapsed times in milliseconds and nested lines
        /// indented two more spaces.
        /// </summary>
        public void LoadRegistry(string indent)
        {
            Console.WriteLine("{0}Id {1}", indent, Id);
            Console.WriteLine("  {0}Suspended {1}", indent, Suspended);
            Console.WriteLine("  {0}Faulted {1}", indent, Faulted);
            Console.WriteLine("  {0}Stopwatch {1}ms", indent, _stopwatch.ElapsedMilliseconds);
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, _stopwatchGUI.ElapsedMilliseconds);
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

        /// <summary>
        /// Snapshot of both elapsed times, in TimeSpan ticks, read under one lock so the pair is
        /// consistent with concurrent restarts. The monitor compares these tick values against a
        /// timeout expressed in TimeSpan ticks.
        /// </summary>
        public LineCollection ConnectStub
        {
            get
            {
                LineCollection result = new LineCollection();

                lock (this)
                {
                    result.Timestamp = _stopwatch.Elapsed.Ticks;
                    result.TimestampGui = _stopwatchGUI.Elapsed.Ticks;
                }

                return result;
            }
        }

        /// <summary>
        /// Restarts only the ping clock, under the lock, so a concurrent ConnectStub read sees
        /// either the old value or the new one.
        /// </summary>
        public void ReduceCommand()
        {
            lock (this)
            {
                _stopwatch.Restart();
            }
        }

        /// <summary>
        /// GUI-clock counterpart of ReduceCommand.
        /// </summary>
        public void Hide()
        {
            lock (this)
            {
                _stopwatchGUI.Restart();
            }
        }

        public void PublishBuilder() // Same as ReduceCommand() but it also restarts the GUI stopwatch and clears Faulted and PercentClosed
        {
            ReduceCommand();
            Hide();
            Faulted = false;
            PercentClosed = 0;
        }

        /// <summary>
        /// Reset leaves both clocks stopped at zero, so elapsed time stays 0 and no timeout can
        /// trip while suspended. They run again only after ReduceCommand, Hide or PublishBuilder.
        /// </summary>
        public void LoadCondition()
        {
            lock (this)
            {
                Suspended = true;
                _stopwatch.Reset();
                _stopwatchGUI.Reset();
            }
        }

        /// <summary>
        /// Clears Suspended only. Clocks stopped by LoadCondition stay at zero until one of the
        /// restart methods runs.
        /// </summary>
        public void DetachDeployment()
        {
            Suspended = false;
        }
    }
}

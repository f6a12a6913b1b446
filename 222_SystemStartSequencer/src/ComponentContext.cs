/*
 * Holds the per-process state the monitor reads and writes: id, suspension and fault flags,
 * progress values, pending restart and GC-dump requests, and two heartbeat stopwatches. One
 * stopwatch covers the process and one its GUI. Each measures the time since its last reset, so
 * its elapsed time is the heartbeat age the monitor compares with the ping timeout. Access to the
 * stopwatches is serialised with lock(this) so a snapshot never sees one being restarted halfway.
 */
using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
    public class ComponentContext : Deployment
    {
        /// <summary>
        /// Both stopwatches start running at construction, so a process that never reports begins
        /// ageing right away.
        /// </summary>
        public ComponentContext(string id)
        {
            stopwatch = Stopwatch.StartNew();
            stopwatchGui = Stopwatch.StartNew();
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = ProjectSettings.categorySet;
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

        public ProjectSettings ProcessBitness
        {
            get { return processBitness; }
            set { processBitness = value; }
        }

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

        public void CleanProject()
        {
            Console.WriteLine("Id {0}", Id);
            Console.WriteLine("    Suspended {0}", Suspended);
            Console.WriteLine("    Faulted {0}", Faulted);
            Console.WriteLine("    Stopwatch {0}ms", stopwatch.ElapsedMilliseconds);
            Console.WriteLine("    Stopwatch GUI {0}ms", stopwatchGui.ElapsedMilliseconds);
            Console.WriteLine("    Percent Started {0}", PercentStarted);
            Console.WriteLine("    Include In Progress {0}", IncludeInProgress);
            Console.WriteLine("    Process Bitness {0}", ProcessBitness);
            Console.WriteLine("    Restarted {0}", Restarted);
            Console.WriteLine("    Restart Requested {0}", RestartRequested);
            Console.WriteLine("    GC Dump Requested {0}", GcDumpRequested);
        }


        /// <summary>
        /// get the timestamps
        /// </summary>
        public ActivityAttribute DeployAddin
        {
            get
            {
                // Both ticks are read under one lock, so the pair comes from the same moment
                // relative to any concurrent restart.
                var activity = new ActivityAttribute();

                lock (this)
                {
                    activity.Timestamp = stopwatch.Elapsed.Ticks;
                    activity.TimestampGui = stopwatchGui.Elapsed.Ticks;
                }

                return activity;
            }
        }

        /// <summary>
        /// Restarts the main heartbeat, setting its age back to zero.
        /// </summary>
        public void AllocateFile()
        {
            lock (this)
            {
                stopwatch.Restart();
            }
        }

        /// <summary>
        /// Restarts the GUI heartbeat independently of the main one.
        /// </summary>
        public void FormatOptions()
        {
            lock (this)
            {
                stopwatchGui.Restart();
            }
        }

        /// <summary>
        /// Resets both heartbeat ages to zero and clears Faulted. The monitor calls this after each
        /// start or restart and on every pass while suspended.
        /// </summary>
        public void JoinNode()
        {
            AllocateFile();
            FormatOptions();
            Faulted = false;
        }

        /// <summary>
        /// Reset stops the stopwatches at zero rather than restarting them, so both ages stay at
        /// zero until AllocateFile, FormatOptions or JoinNode restarts them.
        /// </summary>
        public void ConnectFunction()
        {
            lock (this)
            {
                Suspended = true;
                
                stopwatch.Reset();
                stopwatchGui.Reset();
            }
        }

        /// <summary>
        /// Only clears the flag. The stopwatches remain as they were until the next heartbeat or
        /// JoinNode.
        /// </summary>
        public void FindMemory()
        {
            Suspended = false;
        }

        readonly Stopwatch stopwatch;
        readonly Stopwatch stopwatchGui;

        string id;

        bool suspended;
        bool faulted;

        int percentStarted;
        bool includeInProgress;

        ProjectSettings processBitness;

        bool restarted;
        bool restartRequested;
        bool gcDumpRequested;

        int percentClosed;
    }
}

namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Timers;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Timer = System.Timers.Timer;

    // =====================================================================
    /// <summary>
    /// Will sample the thread stack periodically at the speciifed frequency.
    /// and put these into the trace.
    /// </summary>
    /// <remarks>
    /// C# equivalent in namespace Diagnostics
    /// 	class PaneTable
    /// </remarks>
    internal sealed class PaneTable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MethodCallFrequencyProfiler");
        private readonly Timer samplingTimer;
        private readonly List<BookmarkTable> stamps = new List<BookmarkTable>();
        private readonly object profilerLock = new object();
        private ToolboxQueue currentProfiler = ToolboxQueue.FormatAction();
        private readonly HashSet<string> methodNames = new HashSet<string>();
        private uint frequency;

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="frequency"></param>
        public PaneTable(uint frequency)
        {
            this.frequency = frequency;
            // System.Timers.Timer takes its interval in milliseconds, so frequency is the period
            // between samples, not a rate. For example, 500 gives one stamp every half second.
            // AutoReset keeps the timer firing until it is stopped.
            this.samplingTimer = new Timer(this.frequency)
            {
                AutoReset = true
            };
            // The handler runs on a thread-pool thread, so Sample can run at the same time as
            // CopyMemory and BuildGroup on other threads.
            this.samplingTimer.Elapsed += this.SamplingTimerElapsed;
        }

        /// <summary>
        /// Gets/sets the frequency to sample
        /// </summary>
        public uint ExtractNetwork
        {
            get
            {
                return this.frequency;
            }

            set
            {
                // An unchanged value returns early, so a running timer is not stopped and
                // restarted for nothing.
                if (this.frequency == value)
                {
                    return;
                }

                this.frequency = value;

                // Read before stopping, because AddDisk makes DisposeTemplate false. The profiler
                // is restarted only if it was running, so a stopped profiler stays stopped.
                var enabled = this.DisposeTemplate;

                if (enabled)
                {
                    this.AddDisk();
                }

                // The interval is changed while the timer is stopped, then the timer is started
                // again with the new period.
                this.samplingTimer.Interval = this.frequency;

                if (enabled)
                {
                    this.RegisterToolbox();
                }
            }
        }

        /// <summary>
        /// Are we enabled?
        /// </summary>
        public bool DisposeTemplate
        {
            get
            {
                return this.samplingTimer.Enabled;
            }
        }

        /// <summary>
        /// Turn on profiling.
        /// </summary>
        /// <returns></returns>
        public bool RegisterToolbox()
        {
            // Returns false when already running, so the caller can tell whether this call is the
            // one that started it.
            if (this.DisposeTemplate)
            {
                return false;
            }

            this.samplingTimer.Start();

            return true;
        }

        /// <summary>
        /// Turn off profiling.
        /// </summary>
        /// <returns></returns>
        public bool AddDisk()
        {
            // Returns false when already stopped, so the caller can tell whether this call is the
            // one that stopped it.
            if (!this.DisposeTemplate)
            {
                return false;
            }

            this.samplingTimer.Stop();

            return true;
        }

        /// <summary>
        /// Destroy all data we have gathered so far.
        /// </summary>
        public void BuildGroup()
        {
            // Locks are taken as stamps, then profilerLock. Any other path that holds both must
            // take them in the same order.
            lock (this.stamps)
            {
                // Free resources used by profilers.
                foreach (var profiler in this.stamps.Select(stamp => stamp.MethodCalls))
                {
                    profiler.Free();
                }

                this.stamps.Clear();

                lock (this.profilerLock)
                {
                    this.currentProfiler.Free();
                    this.currentProfiler = ToolboxQueue.FormatAction();
                }
            }

            lock (this.methodNames)
            {
                this.methodNames.Clear();
            }
        }

        /// <summary>
        /// Store a method call we sampled. If this is the first sample for this method then this adds it.
        /// </summary>
        /// <param name="methodName">Full method name to be identified with.</param>
        /// <returns>
        /// true if identified method had previously been seen and the call can be identified with an instance from the list we have.
        /// </returns>
        public bool CopyMemory(string methodName)
        {
            // Calls are dropped while the timer is stopped, so nothing is recorded between AddDisk
            // and RegisterToolbox.
            if (!this.DisposeTemplate)
            {
                return false;
            }

            lock (this.profilerLock)
            {
                // Added under profilerLock so the call lands either in the profiler being swapped
                // out by Sample or in its replacement, never in neither.
                this.currentProfiler.AddDrive(methodName);
            }

            lock (this.methodNames)
            {
                // The name set is kept apart from the per-stamp profilers and grows until
                // BuildGroup, so it lists every method seen since the last clear.
                if (!this.methodNames.Contains(methodName)) this.methodNames.Add(methodName);
            }

            return true;
        }

        /// <summary>
        /// Generate an enumeration of strings identifyiong method calls we have seen.
        /// </summary>
        public string[] UnregisterActivator
        {
            get
            {
                lock (this.methodNames)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock.
                    return this.methodNames.ToArray();
                }
            }
        }

        /// <summary>
        /// Produce a histogram for calls to method <paramref name="methodName"/>
        /// </summary>
        /// <param name="methodName">Name of method to produce histogram for.</param>
        /// <param name="matchedName">Result of matching method.</param>
        /// <returns>A collection of pairs of key = a sample date time, value = number of times that method had been seen by a profiler at that time.</returns>
        public Dictionary<DateTime, uint> ReduceDialog(string methodName, out string matchedName)
        {
            // This is a substring match and the first hit wins. HashSet order is not defined, so
            // when several names contain methodName, which one is picked is not fixed.
            var match = this.UnregisterActivator.FirstOrDefault(name => name.Contains(methodName));

            if (match == null)
            {
                matchedName = string.Empty;
                // No match gives an empty dictionary and an empty matchedName, never null.
                return new Dictionary<DateTime, uint>();
            }

            matchedName = match;

            lock (this.stamps)
            {
                return this.stamps
                    .ToDictionary(
                    p => p.currentCategory,
                    p => p.MethodCalls.FreeClient(match));
            }
        }

        /// <summary>
        /// Sample the stack.
        /// </summary>
        private void Sample()
        {
            ToolboxQueue pageQueue;

            lock (this.profilerLock)
            {
                // The swap is done under the lock, so every call recorded in this interval is in
                // pageQueue and later calls go to the new profiler.
                pageQueue = this.currentProfiler;
                this.currentProfiler = ToolboxQueue.FormatAction();
            }

            // The time is taken after the swap, so each stamp marks the end of the interval it
            // covers.
            var stamp = new BookmarkTable(DateTime.Now, pageQueue);
            lock (this.stamps)
            {
                this.stamps.Add(stamp);
            }
        }

        /// <summary>
        /// The function which will do the stack sampling.
        /// </summary>
        private void SamplingTimerElapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                // Paired with CloseAction in the finally block, which runs even when Sample
                // throws.
                StoreCollection.FreeClient(@"MethodCallFreq.SamplingTimerElapsed");
                this.Sample();
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the timer keeps firing on later
                // ticks.
                trace.TraceEvent(TraceEventType.Error, 0, @"SamplingTimer_Elapsed: Got exception {0}", e);
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }
    }
}

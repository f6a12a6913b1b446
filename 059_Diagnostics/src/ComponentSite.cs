namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Counts method calls per callstack and samples the counts at a fixed interval.
    /// </summary>
    internal sealed class ComponentSite
    {
        #region Statics

        /// <summary>
        /// Source of diagnostic messages.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("MethodCallFrequencyProfiler");

        #endregion

        /// <summary>
        /// Guards the sample list and the live collection together, so a swap in Sample and a count
        /// in SetCallstack never interleave.
        /// </summary>
        private readonly object listLock = new object();
        private readonly List<DialogAttribute> list = new List<DialogAttribute>();
        /// <summary>
        /// Locked on itself rather than on listLock, so StackTraces readers never wait on sampling.
        /// </summary>
        private readonly HashSet<string> stackTraces = new HashSet<string>();

        /// <summary>
        /// The sampling frequency in milliseconds.
        /// </summary>
        private uint frequency;

        private readonly Timer timer;
        /// <summary>
        /// The collection currently being counted into; Sample swaps it out for a fresh one each
        /// tick.
        /// </summary>
        private OutlineEventArgs methodCallCollection = OutlineEventArgs.UncheckSymbol();

        /// <summary>
        /// Create a profiler. Sampling does not start until <see cref="Start"/> is called.
        /// </summary>
        /// <param name="frequency">The sampling frequency in milliseconds</param>
        public ComponentSite(uint frequency)
        {
            this.frequency = frequency;
            // AutoReset keeps the timer firing every interval until Stop; the interval is in
            // milliseconds, so 1000 samples once a second.
            this.timer = new Timer(this.frequency) { AutoReset = true };
            this.timer.Elapsed += this.TimerElapsed;
        }

        /// <summary>
        /// The sampling frequency in milliseconds. It takes effect immediately, even if we are already running.
        /// </summary>
        public uint SamplingFrequency
        {
            get { return this.frequency; }
            set
            {
                if (this.frequency == value)
                {
                    // no change: do nothing
                    return;
                }

                this.frequency = value;

                // Running must be read before Stop, because Stop clears it and the restart below
                // would then be skipped.
                bool running = this.Running;
                if (running)
                {
                    this.Stop();
                }

                // Changing Interval on an enabled System.Timers.Timer restarts its count, so the
                // timer is stopped around the change and restarted only if it was running.
                this.timer.Interval = this.frequency;

                if (running)
                {
                    this.Start();
                }
            }
        }

        /// <summary>
        /// True if sampling is running
        /// </summary>
        public bool Running
        {
            get { return this.timer.Enabled; }
        }

        /// <summary>
        /// Start sampling. Does nothing if already running.
        /// </summary>
        /// <returns>False if already running.</returns>
        public bool Start()
        {
            if (this.Running)
            {
                return false;
            }

            this.timer.Start();
            return true;
        }

        /// <summary>
        /// Stop sampling. Does nothing if already stopped.
        /// </summary>
        /// <returns>False if already stopped.</returns>
        public bool Stop()
        {
            if (!this.Running)
            {
                return false;
            }

            this.timer.Stop();
            return true;
        }

        /// <summary>
        /// Removes all the samples collected so far.
        /// </summary>
        public void ClearCollectedData()
        {
            lock (this.listLock)
            {
                // Each stored sample is freed before the list is cleared, so none outlive the list
                // that owns them.
                foreach (OutlineEventArgs sample in this.list.Select(x => x.MethodCalls))
                {
                    sample.Free();
                }

                this.list.Clear();

                // The live collection is reset in place rather than replaced, under the same lock
                // as the list.
                this.methodCallCollection.Reset();
            }

            lock (this.stackTraces)
            {
                this.stackTraces.Clear();
            }
        }

        /// <summary>
        /// Must be called on all call entries prior to counting. Otherwise your sample will be attributed to someone else.
        /// </summary>
        /// <param name="callstack">The callstack entry.</param>
        public void SetCallstack(string callstack)
        {
            FunctionResolver.EnableToolbar(callstack != null);

            // Calls made while stopped are neither counted nor remembered as stack traces.
            if (!this.Running)
            {
                // Don't bother profiling if we are not enabled
                return;
            }

            lock (this.listLock)
            {
                this.methodCallCollection.CloneLine(callstack);
            }

            lock (this.stackTraces)
            {
                // The HashSet already ignores duplicates; the check only skips a redundant Add.
                if (!this.stackTraces.Contains(callstack))
                {
                    this.stackTraces.Add(callstack);
                }
            }
        }

        /// <summary>
        /// All stack traces seen.
        /// </summary>
        public string[] StackTraces
        {
            get
            {
                lock (this.stackTraces)
                {
                    return this.stackTraces.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns all collected samples for the first stack trace that contains the input parameter <paramref name="callstack"/>
        /// </summary>
        /// <param name="callstack">part of the callstack to look for</param>
        /// <param name="callerFound">the stack trace found, or empty</param>
        /// <returns>the call counts by sample time</returns>
        public Dictionary<DateTime, uint> GetMethodCallInfoFor(string callstack, out string callerFound)
        {
            FunctionResolver.EnableToolbar(callstack != null);

            // Substring match on a snapshot of the traces; with several matches the first in set
            // order wins, and that order is not defined.
            string key = this.StackTraces.FirstOrDefault(x => x.Contains(callstack));
            if (key == null)
            {
                callerFound = string.Empty;
                return new Dictionary<DateTime, uint>();
            }

            callerFound = key;

            Dictionary<DateTime, uint> dictionary;
            lock (this.listLock)
            {
                // One entry per timestamp; samples with the same DateTime.Now are merged, with
                // their counts added together.
                dictionary = this.list.GroupBy(tuple => tuple.Timestamp).ToDictionary(group => group.Key, group => group.Aggregate(0u, (total, tuple) => total + tuple.MethodCalls.PublishTreeNode(key)));
            }

            return dictionary;
        }

        /// <summary>
        /// Sample our callstack counters and store the results in this.list
        /// </summary>
        private void Sample()
        {
            lock (this.listLock)
            {
                // The filled collection moves into the stored sample and a new empty one takes its
                // place, so each sample holds only the calls made since the previous tick.
                OutlineEventArgs methodCallCollection = this.methodCallCollection;
                this.methodCallCollection = OutlineEventArgs.UncheckSymbol();
                DialogAttribute sample = new DialogAttribute(DateTime.Now, methodCallCollection);
                this.list.Add(sample);
            }
        }

        /// <summary>
        /// Takes a sample each time the timer elapses.
        /// </summary>
        /// <param name="sender">timer</param>
        /// <param name="e">elapsed</param>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so exceptions are logged here rather than
            // escaping into the timer.
            try
            {
                LineContext.PublishTreeNode("MethodCallFreq.SamplingTimerElapsed");
                this.Sample();
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                // Runs even when sampling fails, matching the PublishTreeNode call above.
                LineContext.PublishDialog();
            }
        }

        /// <summary>
        /// Basically a two pair tuple of timestamp and sample
        /// </summary>
        private class DialogAttribute
        {
            private readonly DateTime timestamp;
            private readonly OutlineEventArgs methodCalls;

            /// <summary>
            /// create a sample
            /// </summary>
            /// <param name="timestamp">the timestamp</param>
            /// <param name="methodCalls">the sample</param>
            public DialogAttribute(DateTime timestamp, OutlineEventArgs methodCalls)
            {
                this.timestamp = timestamp;
                this.methodCalls = methodCalls;
            }

            /// <summary>
            /// the timestamp
            /// </summary>
            public DateTime Timestamp
            {
                get { return this.timestamp; }
            }

            /// <summary>
            /// the sample
            /// </summary>
            public OutlineEventArgs MethodCalls
            {
                get { return this.methodCalls; }
            }
        }
    }
}

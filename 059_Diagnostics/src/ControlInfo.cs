/*
 * Counts calls per method name over successive time slices. RecordCall adds to the current
 * MethodCallCounts while the timer runs. On each timer tick, TakeSample swaps in a fresh pooled
 * counts object and stores the finished one with a DateTime.Now timestamp, so the sample list
 * keeps growing until Clear frees and empties it. GetCallHistory looks up one recorded name by
 * substring and returns its count for each sample time. Counts are guarded by samplesLock and the
 * name set by its own lock, because RecordCall, the timer thread and readers can run on different
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
    // BEWARE: Shared between threads
    internal class MethodCallCounts : IMemoryPoolable
    {
        /// <summary>
        /// Call count per method name; Increment, GetCount and MethodNames all lock on this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, uint> counts = new Dictionary<string, uint>();

        public MethodCallCounts() { }

        /// <summary>
        /// Instances are taken from and handed back to this shared pool through Get and Free, so an
        /// object must not be used after it is freed.
        /// </summary>
        private static readonly MemoryPool<MethodCallCounts> Pool = new MemoryPool<MethodCallCounts>(true);
        public static MethodCallCounts Get()
        {
            return Pool.Get();
        }

        public string[] MethodNames
        {
            get
            {
                lock (counts)
                {
                    // The keys are copied under the lock, so callers get an array that later
                    // increments cannot change.
                    return counts.Keys.Distinct().ToArray();
                }
            }
        }

        public void Increment(string methodName)
        {
            lock (counts)
            {
                // A name seen for the first time starts at 1, and each later call adds one; three
                // calls for "Load" leave 3.
                if (counts.TryGetValue(methodName, out uint count))
                {
                    counts[methodName] = ++count;
                }
                else
                {
                    counts[methodName] = 1;
                }
            }
        }

        public uint GetCount(string methodName)
        {
            lock (counts)
            {
                // A name that was never incremented reports 0 rather than throwing.
                return counts.TryGetValue(methodName, out uint count) ? count : 0;
            }
        }

        public void Reset()
        {
            // Empties all counts so the object can go on serving as the current slice.
            counts.Clear();
        }

        public void Free()
        {
            Pool.Free(this);
        }
    }

    // BEWARE: Shared between threads
    internal sealed class MethodCallFrequencyProfiler
    {
        /// <summary>
        /// The interval is in milliseconds, as System.Timers.Timer uses it, and that timer rejects
        /// zero.
        /// </summary>
        private uint samplingInterval;
        private readonly System.Timers.Timer samplingTimer;

        private readonly object samplesLock = new object();
        private readonly List<Sample> samples = new List<Sample>();
        /// <summary>
        /// The slice RecordCall is currently filling; it is replaced on each sample and is only
        /// read or swapped under samplesLock.
        /// </summary>
        private MethodCallCounts currentCounts = MethodCallCounts.Get();

        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler");

        /// <summary>
        /// Every name recorded since the last Clear, kept apart from the samples so a name can be
        /// listed before any finished sample holds it.
        /// </summary>
        private readonly HashSet<string> methodNames = new HashSet<string>();

        public MethodCallFrequencyProfiler(uint samplingInterval)
        {
            this.samplingInterval = samplingInterval;
            // Once started, the timer repeats every interval; the constructor leaves it stopped
            // until Start.
            samplingTimer = new System.Timers.Timer(this.samplingInterval) { AutoReset = true };
            samplingTimer.Elapsed += new System.Timers.ElapsedEventHandler(SamplingTimer_Elapsed);
        }

        public uint SamplingInterval
        {
            get
            {
                return samplingInterval;
            }
            set
            {
                if (samplingInterval == value)
                {
                    return;
                }
                samplingInterval = value;

                // Stopping and restarting a running timer makes the new interval count from now; a
                // stopped timer just keeps the value for its next Start.
                bool enabled = IsRunning;
                if (enabled)
                {
                    Stop();
                }

                samplingTimer.Interval = samplingInterval;

                if (enabled)
                {
                    Start();
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                return samplingTimer.Enabled;
            }
        }

        /// <summary>
        /// Returns false and does nothing when the timer is already running.
        /// </summary>
        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }
            samplingTimer.Start();
            return true;
        }

        /// <summary>
        /// Returns false and does nothing when the timer is already stopped.
        /// </summary>
        public bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            samplingTimer.Stop();
            return true;
        }

        public void Clear()
        {
            lock (samplesLock)
            {
                // Each sample owns its pooled counts object, so that object goes back to the pool
                // before the list is emptied.
                foreach (MethodCallCounts info in samples.Select(sample => sample.MethodCalls))
                {
                    info.Free();
                }
                samples.Clear();
                // The current slice is reset rather than replaced, so RecordCall keeps writing to
                // the same object.
                currentCounts.Reset();
            }

            lock (methodNames)
            {
                methodNames.Clear();
            }
        }

        public void RecordCall(string methodName)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(methodName != null);
            // Calls made while the profiler is stopped are dropped, not counted.
            if (!IsRunning)
            {
                return;
            }

            // Holding samplesLock means each increment happens wholly before or wholly after a
            // swap in TakeSample.
            lock (samplesLock)
            {
                currentCounts.Increment(methodName);
            }

            lock (methodNames)
            {
                if (!methodNames.Contains(methodName))
                    methodNames.Add(methodName);
            }
        }

        public string[] RecordedMethodNames
        {
            get
            {
                lock (methodNames)
                {
                    return methodNames.ToArray();
                }
            }
        }

        public Dictionary<DateTime, uint> GetCallHistory(string partialName, out string methodName)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(partialName != null);
            // Takes the first recorded name that contains partialName as an ordinal,
            // case-sensitive substring. The name set has no defined order, so when several names
            // match, such as "LoadA" and "LoadB" for "Load", either one may be chosen.
            string foundName = RecordedMethodNames.FirstOrDefault(name => name.Contains(partialName));
            // With no match, methodName is empty and the history is an empty dictionary.
            if (foundName == null)
            {
                methodName = string.Empty;
                return new Dictionary<DateTime, uint>();
            }
            methodName = foundName;
            Dictionary<DateTime, uint> result;
            // Every sample time appears in the result, with 0 for slices in which the method was
            // not called.
            lock (samplesLock)
            {
                // Keys are sample timestamps from DateTime.Now. Samples with the same timestamp
                // are merged, with their counts added together.
                result = samples.GroupBy(sample => sample.Timestamp).ToDictionary(group => group.Key, group => group.Aggregate(0u, (total, sample) => total + sample.MethodCalls.GetCount(foundName)));
            }
            return result;
        }

        private void TakeSample()
        {
            lock (samplesLock)
            {
                // The finished slice goes into a Sample, which owns it until Clear; RecordCall
                // carries on at once into the new object.
                MethodCallCounts finishedList = currentCounts;
                currentCounts = MethodCallCounts.Get();

                // The timestamp marks the end of the slice, which is the tick time, not the moment
                // counting began.
                Sample sample = new Sample(DateTime.Now, finishedList);
                samples.Add(sample);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick, and logs any exception so that a failed
        /// sample does not escape the handler.
        /// </summary>
        private void SamplingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs args)
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
                TakeSample();
            }
            // ReSharper disable once CatchAllClause
            catch (Exception e) // NOSONAR
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", e);
            }
            finally
            {
                // The debug name is cleared in finally so the pooled thread does not keep it after
                // this tick.
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pairs the end time of a slice with its counts; neither changes after construction.
        /// </summary>
        private class Sample
        {
            private readonly DateTime timestamp;
            private readonly MethodCallCounts methodCalls;

            public Sample(DateTime timestamp, MethodCallCounts methodCalls)
            {
                this.timestamp = timestamp;
                this.methodCalls = methodCalls;
            }

            public DateTime Timestamp
            {
                get
                {
                    return timestamp;
                }
            }

            public MethodCallCounts MethodCalls
            {
                get
                {
                    return methodCalls;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Class for measuring the call frequency of methods.  Note: a busy thread calling MakeCall can
    /// run a little slower as it contends for the lock.  See also MemoryPool.Get.
    /// Thread safe.
    /// </summary>
    internal sealed class MethodCallFrequencyProfiler
    {
        /// <summary>How often the samples are taken, in milliseconds</summary>
        private uint samplingInterval;

        /// <summary>Timer for taking samples</summary>
        private readonly Timer samplingTimer;

        /// <summary>Lock for access to callCounts and samples</summary>
        private readonly object sync = new object();

        /// <summary>The samples over time</summary>
        private readonly List<Sample> samples = new List<Sample>();

        /// <summary>The current set of method counts.</summary>
        private MethodCallCounts callCounts = MethodCallCounts.Get();

        /// <summary>Distinct set of observed method names</summary>
        private readonly HashSet<string> methodNames = new HashSet<string>();

        /// <summary>Constructor</summary>
        /// <param name="samplingInterval">Sampling interval in milliseconds</param>
        public MethodCallFrequencyProfiler(uint samplingInterval)
        {
            this.samplingInterval = samplingInterval;
            // The timer is created stopped; samples are taken only between Start and Stop.
            samplingTimer = new Timer(this.samplingInterval) {AutoReset = true};
            samplingTimer.Elapsed += SamplingTimerElapsed;
        }

        /// <summary>Trace object</summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MethodCallFrequencyProfiler");

        /// <summary>Sampling interval in milliseconds</summary>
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
                // The running state is read after the new value is stored, so a restart always
                // uses the new interval.
                bool wasRunning = IsRunning;
                if (wasRunning)
                {
                    Stop();
                }

                samplingTimer.Interval = samplingInterval;
                if (wasRunning)
                {
                    Start();
                }
            }
        }

        /// <summary>True if profiling is active</summary>
        public bool IsRunning
        {
            get
            {
                return samplingTimer.Enabled;
            }
        }

        /// <summary>
        /// Start profiling
        /// </summary>
        /// <returns>True if started; false if already running</returns>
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
        /// Stop profiling
        /// </summary>
        /// <returns>True if stopped; false if not running</returns>
        public bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            samplingTimer.Stop();

            return true;
        }

        /// <summary>Delete all current data</summary>
        public void Clear()
        {
            lock (sync)
            {
                // Each sample owns its counts object, so all of them go back to the pool before
                // the list is cleared.
                foreach (MethodCallCounts counts in samples.Select(sample => sample.MethodCalls))
                {
                    counts.Free();
                }

                samples.Clear();
                // The live counts object is reset rather than freed, so MakeCall keeps recording
                // into it.
                callCounts.Reset();
            }

            lock (methodNames)
            {
                methodNames.Clear();
            }
        }

        /// <summary>Record an invocation of the given method</summary>
        /// <param name="methodName">Method name</param>
        public void MakeCall(string methodName)
        {
            PriroraAssert.Assert(methodName != null);
            // Calls made while stopped are dropped entirely, including their names.
            if (!IsRunning)
            {
                return;
            }

            // sync guards the swap of callCounts in TakeSample, so no call is recorded into a set
            // that has already become a sample.
            lock (sync)
            {
                callCounts.RecordCall(methodName);
            }

            // Names use their own lock so a UI read does not wait behind sampling.
            lock (methodNames)
            {
                if (!methodNames.Contains(methodName))
                {
                    methodNames.Add(methodName);
                }
            }
        }

        /// <summary>Get list of methods for UI</summary>
        public string[] MethodNames
        {
            get
            {
                lock (methodNames)
                {
                    return methodNames.ToArray();
                }
            }
        }

        /// <summary>
        /// Given a method name, get information on when it was called
        /// </summary>
        /// <param name="partialName">Method name, or part of it</param>
        /// <param name="fullName">Method full name</param>
        /// <returns>Call-counts and time-stamps</returns>
        public Dictionary<DateTime, uint> GetCallHistory(string partialName, out string fullName)
        {
            PriroraAssert.Assert(partialName != null);
            // The first matching name wins, and HashSet order is unspecified; "Load" could match
            // either "A.Load" or "B.LoadAll".
            string match = MethodNames.FirstOrDefault(name => name.Contains(partialName));
            if (match == null)
            {
                fullName = string.Empty;
                return new Dictionary<DateTime, uint>();
            }

            fullName = match;
            lock (sync)
            {
                // Samples that share a DateTime.Now value are merged, with their counts added
                // together.
                return samples.GroupBy(sample => sample.Timestamp)
                    .ToDictionary(group => group.Key, group => group.Aggregate(0u, (total, sample) => total + sample.MethodCalls.GetCallCount(match)));
            }
        }

        /// <summary>Generate a sample</summary>
        private void TakeSample()
        {
            lock (sync)
            {
                // Swapping in a fresh set makes each sample hold only the calls made during one
                // interval.
                MethodCallCounts current = callCounts;
                callCounts = MethodCallCounts.Get();
                var sample = new Sample(DateTime.Now, current);
                // Samples accumulate with no limit until Clear is called.
                samples.Add(sample);
            }
            
        }

        /// <summary>Sampling timer tick</summary>
        private void SamplingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
                TakeSample();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>Sample time and method counts</summary>
        private class Sample
        {
            /// <summary>Timestamp</summary>
            private readonly DateTime timestamp;

            /// <summary>Per-method call-counts</summary>
            private readonly MethodCallCounts methodCalls;

            /// <summary>Constructor</summary>
            /// <param name="timestamp">Timestamp value</param>
            /// <param name="methodCalls">Call-counts</param>
            public Sample(DateTime timestamp, MethodCallCounts methodCalls)
            {
                this.timestamp = timestamp;
                this.methodCalls = methodCalls;
            }

            /// <summary>Read-only property Timestamp.</summary>
            public DateTime Timestamp
            {
                get
                {
                    return timestamp;
                }
            }

            /// <summary>Read-only property MethodCalls.</summary>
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

/*
 * Records method calls in sampling windows. While the repeating timer runs, IncreaseOutline writes
 * each name into the live ComponentList buffer. Each tick swaps that buffer out into a
 * time-stamped PageHelper kept in samples. IncreaseCondition then maps each sample time to one
 * method's value from that sample. bufferLock guards the live buffer, and samples and methodNames
 * each use their own lock, because ticks run on other threads than callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class VectorResolver
    {
        public uint ExitProject
        {
            get => samplingInterval;
            set
            {
                // Returning early on an unchanged value avoids a needless stop and restart.
                if (samplingInterval == value) return;

                samplingInterval = value;

                // A running timer is stopped, given the new interval and started again, so it
                // stays enabled. A stopped timer only takes the new interval.
                bool enabled = ChangeFile;
                if (enabled) UncheckNode();
                samplingTimer.Interval = samplingInterval;
                if (enabled) CloneDirectory();
            }
        }

        public bool ChangeFile => samplingTimer.Enabled;

        public bool CloneDirectory()
        {
            // Returns false when the timer is already running, so the caller can tell whether this
            // call started sampling.
            if (ChangeFile) return false;

            samplingTimer.Start();

            return true;
        }

        public bool UncheckNode()
        {
            if (!ChangeFile) return false;

            samplingTimer.Stop();

            return true;
        }

        public void RegisterEditor()
        {
            // Locks nest here as samples, then bufferLock. SwapBuffer takes them one at a time,
            // never in the reverse order.
            lock (samples)
            {
                foreach (ComponentList methodCalls in from x in samples select x.MethodCalls)
                {
                    methodCalls.Free();
                }

                samples.Clear();

                // The live buffer is also freed and replaced, so calls recorded before the reset
                // do not reach the next sample.
                lock (bufferLock) { currentBuffer.Free(); currentBuffer = ComponentList.UncheckSolution(); }
            }

            lock (methodNames) methodNames.Clear();
        }

        public bool IncreaseOutline(string methodName)
        {
            // Calls made while sampling is stopped are dropped and reported as false.
            if (!ChangeFile) return false;

            lock (bufferLock) currentBuffer.ChangeMemory(methodName);

            lock (methodNames)
            {
                if (!methodNames.Contains(methodName))
                {
                    methodNames.Add(methodName);
                }
            }

            return true;
        }

        public string[] DisposeToolbar
        {
            get
            {
                lock (methodNames) return methodNames.ToArray();
            }
        }

        public Dictionary<DateTime, uint> IncreaseCondition(string filter, out string methodName)
        {
            // The filter is a substring match and the first name the HashSet yields wins. For
            // example, filter "Load" over "LoadFile" and "Reload" may pick either one.
            string match = DisposeToolbar.FirstOrDefault(x => x.Contains(filter));

            if (match == null)
            {
                methodName = string.Empty;

                return new Dictionary<DateTime, uint>();
            }
            else
            {
                methodName = match;

                // Each sample gives one entry, keyed by the time its buffer was swapped out.
                lock (samples) return samples.ToDictionary(x => x.colorEnabled, x => x.MethodCalls.AttachNetwork(match));
            }
        }

        void SwapBuffer()
        {
            ComponentList methodCalls;

            lock (bufferLock)
            {
                // The swap happens under bufferLock, so IncreaseOutline cannot write into a buffer
                // after it is handed to a sample.
                methodCalls = currentBuffer;

                currentBuffer = ComponentList.UncheckSolution();
            }

            PageHelper mcfp = new PageHelper(DateTime.Now, methodCalls);

            lock (samples) samples.Add(mcfp);
        }

        /// <summary>
        /// When the Timer is elapsed, take a snapshot of the current buffer and begin a new buffer.
        /// </summary>
        /// <param name="sender">Timer object which has elapsed.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSamplingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ProjectResolver.ExitProject("MethodCallFreq.SamplingTimerElapsed");

                SwapBuffer();
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so the timer keeps ticking.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", exception);
            }
            finally
            {
                // Runs even when the swap throws, pairing with the ExitProject call above.
                ProjectResolver.ChangeFile();
            }
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler", true);

        public VectorResolver(uint interval)
        {
            samplingInterval = interval;

            System.Timers.Timer timer = new System.Timers.Timer(samplingInterval);

            // AutoReset true makes the timer fire every interval until UncheckNode. It stays
            // stopped after construction until CloneDirectory.
            timer.AutoReset = true;

            samplingTimer = timer;

            samplingTimer.Elapsed += OnSamplingTimerElapsed;
        }

        private readonly List<PageHelper> samples = new List<PageHelper>();

        private readonly object bufferLock = new object();

        private ComponentList currentBuffer = ComponentList.UncheckSolution();

        private readonly System.Timers.Timer samplingTimer;

        private readonly HashSet<string> methodNames = new HashSet<string>();

        private uint samplingInterval;
    }
}

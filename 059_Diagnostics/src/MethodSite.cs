using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>Maintains call frequency numbers for a particular method</summary>
    internal sealed class MethodSite
    {
        #region Sampling state
        /// <summary>
        /// Trace source for errors raised on the sampling timer thread, where nothing else would
        /// catch them.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource tracer = new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler");
        /// <summary>
        /// One bucket per elapsed sampling interval, appended only by SwapQueues; never trimmed
        /// except by SearchDeployment.
        /// </summary>
        private readonly List<FunctionQueue> queues = new List<FunctionQueue>();
        private readonly object queueLock = new object();
        //The currently active queue set that is filling up with info
        private QueueOptions activeQueue = QueueOptions.SelectPartition();
        private uint samplingRate;//milliseconds
        private readonly System.Timers.Timer samplingTimer;
        private readonly HashSet<string> calledMethods = new HashSet<string>();
        #endregion
        #region Construction
        /// <summary>Create a method call sampler</summary>
        /// <param name="samplingRate">Your sampling rate in milliseconds</param>
        public MethodSite(uint samplingRate)
        {
            this.samplingRate = samplingRate;
            // AutoReset keeps the timer firing every interval, so each tick closes exactly one
            // bucket.
            this.samplingTimer = new System.Timers.Timer(this.samplingRate) { AutoReset = true };
            samplingTimer.Elapsed += this.SamplingTimerElapsed;
        }
        #endregion
        #region Configuration
        /// <summary>Get or set the sampling rate in milliseconds.</summary>
        /// <remarks>If you change the sampling rate while sampling, sampling is restarted with the new rate.</remarks>
        public uint ToggleImage
        {
            get { return samplingRate; }
            set
            {
                if (this.samplingRate == value)
                    return;

                samplingRate = value;

                // Sampling is stopped around the interval change and restarted only if it was
                // running, so a stopped sampler stays stopped.
                bool startSampling = this.SelectDomain;
                if (startSampling)
                {
                    this.UnregisterResource();
                }
                this.samplingTimer.Interval = this.samplingRate;
                if (startSampling)
                {
                    this.TestNetwork();
                }
            }
        }
        #endregion
        #region Start stop sampling control
        /// <summary>Set true if sampling is active. In that case the MethodCalls collection is being filled.</summary>
        public bool SelectDomain { get { return samplingTimer.Enabled; } }

        /// <summary>Activates sampling.</summary>
        /// <returns>true iff sampling was not already active</returns>
        public bool TestNetwork()
        {
            if (this.SelectDomain)
                return false; // already running
            this.samplingTimer.Start();
            return true;
        }

        /// <summary>This halts sampling</summary>
        /// <returns>true iff sampling was active beforehand</returns>
        public bool UnregisterResource()
        {
            if (!this.SelectDomain)
                return false; // already stopped
            this.samplingTimer.Stop();
            return true;
        }

        /// <summary>Resets the method call intervals.</summary>
        public void SearchDeployment()
        {
            // Locks the queues list itself while queueLock guards activeQueue, so the nested lock
            // order is queues then queueLock.
            lock (queues)
            {
                foreach (var queueOptions in queues.Select(q => q.MethodCalls))
                {
                    // Each bucket's store is freed before the list is dropped; the active
                    // bucket is freed and replaced below.
                    queueOptions.Free();
                }
                queues.Clear();
                lock (queueLock)
                {
                    activeQueue.Free();
                    activeQueue = QueueOptions.SelectPartition();
                }
            }

            lock (calledMethods)
            {
                calledMethods.Clear();
            }
        }
        #endregion
        #region Intervening in method call measurement
        /// <summary> Process a method entry event.
        /// This method must be called every time this method is entered. </summary>
        /// <returns>true iff sampling is active.</returns>
        public bool CleanContext(string methodName)
        {
            // Calls made while sampling is stopped are ignored entirely, not even recorded as
            // names.
            if (!this.SelectDomain)
                return false;
            lock (queueLock)
            {
                activeQueue.DeployAddin(methodName);
            }
            lock (calledMethods)
            {
                if (!calledMethods.Contains(methodName))
                    calledMethods.Add(methodName);
            }
            return true;
        }

        /// <summary>All the names of the methods called with method call information so far.</summary>
        public string[] UnregisterNode { get { lock (calledMethods) { return this.calledMethods.ToArray(); } } }

        /// <summary>Represent the call frequencies histogram as a vector. </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="fullMethodName">Set to the full name of the first method whose name contains methodName, or empty if there is none.</param>
        /// <returns>The date-time is the starting time of the bucket. The uint value is the total number of method calls made within the bucket.</returns>
        public Dictionary<DateTime, uint> DisposeVector(string methodName, out string fullMethodName)
        {
            string searchString = methodName;
            // Substring match against recorded names, so the first hit wins when several names
            // contain the search text.
            var methodNames = this.UnregisterNode.FirstOrDefault(item => item.Contains(searchString));
            if (methodNames == null)
            {
                fullMethodName = String.Empty;
                return new Dictionary<DateTime, uint>();
            }
            fullMethodName = methodNames;
            // Keys are bucket start times; buckets closed with the same DateTime.Now are merged,
            // with their counts added together.
            lock (queues)
            {
                return this.queues.GroupBy(q => q.currentFilter)
                    .ToDictionary(g => g.Key, g => g.Aggregate(0u, (total, q) => total + q.MethodCalls.CloneOptions(methodNames)));
            }
        }
        #endregion
        #region Private methods
        private void SwapQueues()
        {
            //Use locks so that MethodEnter() doesn't have to be synchronized.
            QueueOptions queueToDispose;
            // Only the swap is done under queueLock so callers recording calls are blocked for as
            // short a time as possible.
            lock (queueLock) // stop entries being appended while we swap the queues
            {
                queueToDispose = activeQueue;
                activeQueue = QueueOptions.SelectPartition();//cleared queue
            }
            // The bucket is stamped with the time it was closed, not when it started filling.
            var bookkeeping = new FunctionQueue(DateTime.Now, queueToDispose);
            // Added under the queues lock, like SearchDeployment and DisposeVector's readers.
            lock (queues)
            {
                queues.Add(bookkeeping);
            }
        }
        private void SamplingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ProjectStream.CloneOptions("MethodCallFreq.SamplingTimerElapsed");
                SwapQueues();
            }
            catch (Exception ex)
            {
                tracer.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                ProjectStream.CopyComponent();
            }
        }
        #endregion
    }
}

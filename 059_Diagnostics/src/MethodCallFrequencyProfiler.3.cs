/*
 * Counts calls by method name over time. While the sampling timer runs, Add increments the count
 * for a name in the current MethodCallTable. Each timer tick moves that table into actionStream
 * under the tick's DateTime.Now and puts a fresh pooled table in its place. GetData later resolves
 * a partial name against every name seen and returns that name's count per recorded time slice.
 * dataLock guards the current table and actionStream, while methodNameSet is locked on itself, so
 * recording names and swapping tables do not block each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;
namespace PRIRORA.Diagnostics
{
    internal sealed class MethodCallFrequencyProfiler
    {
        /// <summary>
        /// Pairs a finished time slice's call counts with the time the slice was closed.
        /// </summary>
        private class ActionStreamEntry
        {
            private readonly DateTime timeStamp;
            private readonly MethodCallTable methodCalls;
            public ActionStreamEntry(DateTime timeStamp, MethodCallTable methodCalls)
            {
                this.timeStamp = timeStamp;
                this.methodCalls = methodCalls;
            }
            public DateTime Timestamp { get { return this.timeStamp; } }
            public MethodCallTable MethodCalls { get { return this.methodCalls; } }
        }
        private uint samplingIntervalMilliseconds;
        private readonly System.Timers.Timer samplingTimer;
        /// <summary>
        /// Closed slices in the order they were appended; each holds a pooled table that only Clear
        /// returns to the pool.
        /// </summary>
        private readonly List<ActionStreamEntry> actionStream = new List<ActionStreamEntry>();
        private MethodCallTable currentMethodCallTable = MethodCallTable.GetInstance();
        /// <summary>
        /// Every name passed to Add while running since the last Clear, used by GetData to resolve
        /// partial names.
        /// </summary>
        private readonly HashSet<string> methodNameSet = new HashSet<string>();
        private readonly object dataLock = new object();
        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler");
        public MethodCallFrequencyProfiler(uint samplingIntervalMilliseconds)
        {
            this.samplingIntervalMilliseconds = samplingIntervalMilliseconds;
            this.samplingTimer = new System.Timers.Timer(this.samplingIntervalMilliseconds) { AutoReset = true };
            this.samplingTimer.Elapsed += this.SamplingTimer_Elapsed;
        }
        public uint SamplingInterval
        {
            get { return this.samplingIntervalMilliseconds; }
            set
            {
                if (this.samplingIntervalMilliseconds == value) return;
                this.samplingIntervalMilliseconds = value;
                // The timer is stopped around the change and restarted only if it was running, so
                // a stopped profiler stays stopped.
                var wasRunning = this.IsRunning;
                if (wasRunning)
                    this.Stop();
                this.samplingTimer.Interval = this.samplingIntervalMilliseconds;
                if (wasRunning)
                    this.Start();
            }
        }
        public bool IsRunning
        {
            get { return this.samplingTimer.Enabled; }
        }
        /// <summary>
        /// Returns false when already running, so a caller can tell whether this call started
        /// sampling; Stop mirrors this.
        /// </summary>
        public bool Start()
        {
            if (this.IsRunning)
                return false;
            this.samplingTimer.Start();
            return true;
        }
        public bool Stop()
        {
            if (!this.IsRunning)
                return false;
            this.samplingTimer.Stop();
            return true;
        }
        public void Clear()
        {
            lock (this.dataLock)
            {
                // Each closed table goes back to the pool before the list is emptied. The current
                // table is still in use by Add, so it is emptied in place instead.
                foreach (var actionStreamEntry in this.actionStream.Select(a => a.MethodCalls))
                {
                    actionStreamEntry.Free();
                }
                this.actionStream.Clear();
                this.currentMethodCallTable.Reset();
            }
            lock (this.methodNameSet)
            {
                this.methodNameSet.Clear();
            }
        }
        
        public void Add(string methodName)
        {
            PriroraAssert.Assert(methodName != null);
            // Calls made while the sampling timer is stopped are dropped entirely, and their names
            // are not recorded.
            if (!this.IsRunning)
                return;
            lock (this.dataLock)
            {
                this.currentMethodCallTable.IncrementMethodCount(methodName);
            }
            lock (this.methodNameSet)
            {
                if (!this.methodNameSet.Contains(methodName))
                    this.methodNameSet.Add(methodName);
            }
        }
        public string[] MethodNames
        {
            get
            {
                lock (this.methodNameSet)
                {
                    return this.methodNameSet.ToArray();
                }
            }
        }
        public Dictionary<DateTime, uint> GetData(string fullMethodName, out string resultantMethodName)
        {
            var requestData = new MethodDataRequest { RequestedMethodName = fullMethodName };
            PriroraAssert.Assert(requestData.RequestedMethodName != null);
            // Takes the first seen name that contains the requested text; e.g. "Foo" matches
            // "A.Foo" or "A.FooBar". When several names match, the winner follows the HashSet's
            // enumeration order.
            requestData.ResultantMethodName = this.MethodNames.FirstOrDefault(requestData.Matches);
            if (requestData.ResultantMethodName == null)
            {
                // No match yields an empty string and an empty dictionary rather than null.
                resultantMethodName = String.Empty;
                return new Dictionary<DateTime, uint>();
            }
            resultantMethodName = requestData.ResultantMethodName;
            // Slices in which the resolved name was never called still appear, with a count of 0.
            lock (this.dataLock)
            {
                // Entries that share the same DateTime.Now timestamp, which can happen with very
                // short intervals given the clock resolution, are merged, with their counts added.
                return this.actionStream.GroupBy(a => a.Timestamp).ToDictionary(group => group.Key, group => group.Aggregate(0u, (total, a) => total + requestData.GetCallCount(a)));
            }
        }
        private void CreateNewMethodCallList()
        {
            lock (this.dataLock)
            {
                // The swap and the append happen under one lock, so no Add lands in a table after
                // it has been filed. The stored time is when the slice ended, not when it began.
                var oldMethodCallList = this.currentMethodCallTable;
                this.currentMethodCallTable = MethodCallTable.GetInstance();
                var actionStreamEntry = new ActionStreamEntry(DateTime.Now, oldMethodCallList);
                this.actionStream.Add(actionStreamEntry);
            }
        }
        private void SamplingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
                this.CreateNewMethodCallList();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the timer keeps running, and the next tick
                // tries again.
                Log.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        /// <summary>
        /// Holds the text asked for and the full name it resolved to, so matching and per-slice
        /// counting use the same request.
        /// </summary>
        private sealed class MethodDataRequest
        {
            public string RequestedMethodName;
            public string ResultantMethodName;
            public bool Matches(string methodName)
            {
                return methodName.Contains(this.RequestedMethodName);
            }
            public uint GetCallCount(ActionStreamEntry action)
            {
                // Counts by the resolved full name, not the requested fragment, so other names
                // that merely contain the fragment are not added in.
                return action.MethodCalls.GetMethodCallCount(ResultantMethodName);
            }
        }
    }
}

/*
 * Samples how often named calls occur over time. While the timer runs, CleanClient adds one to the
 * current PartitionInfoMethodTree for a name and remembers that name. Each timer tick moves the
 * current counts into a timestamped record and takes a fresh pooled instance. CloneOutline picks a
 * remembered name containing a filter string and returns its count for each recorded interval.
 * _lock guards the current sample and the stored records, and the name set is locked on itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using Timer=System.Timers.Timer;

namespace PRIRORA.Diagnostics
{
    sealed class StoreMethodTree
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MethodCallFrequencyProfiler");
        /// <summary>
        /// Given in milliseconds, as passed to the System.Timers.Timer.
        /// </summary>
        private uint _samplingInterval;
        private readonly Timer _samplingTimer;
        private readonly object _lock = new object();
        private readonly List<StoreRecord> _storedSamples = new List<StoreRecord>();
        /// <summary>
        /// Taken from the pool at construction. TakeSample replaces it each interval and hands the
        /// old instance to a record.
        /// </summary>
        private PartitionInfoMethodTree _currentSample = PartitionInfoMethodTree.FreeNode();
        readonly HashSet<string> _namespaces = new HashSet<string>();

        public StoreMethodTree(uint samplingInterval)
        {
            _samplingInterval = samplingInterval;
            _samplingTimer = new Timer(_samplingInterval) { AutoReset = true };
            _samplingTimer.Elapsed += SamplingTimer_Elapsed;
        }

        public uint OrderToolbar
        {
            get { return _samplingInterval; }
            set
            {
                if(_samplingInterval == value) {
                    return;
                }

                _samplingInterval = value;

                // The timer is stopped before Interval changes and restarted afterwards, so the
                // running state is unchanged; a stopped timer stays stopped.
                bool running = CopyConnection;
                if(running) {
                    DisableDirectory();
                }
                _samplingTimer.Interval = _samplingInterval;
                if(running) {
                    JoinView();
                }
            }
        }
        public bool CopyConnection
        {
            get { return _samplingTimer.Enabled; }
        }

        /// <summary>
        /// JoinView and DisableDirectory both return true only when the call actually changed the
        /// running state.
        /// </summary>
        public bool JoinView()
        {
            if(CopyConnection) {
                return false;
            }

            _samplingTimer.Start();
            return true;
        }
        public bool DisableDirectory()
        {
            if(!CopyConnection) {
                return false;
            }
          
            _samplingTimer.Stop();
            return true;
        }

        public void AllocateStore()
        {
            lock(_lock) {
                foreach(var storedSample in _storedSamples
                    .Select(storeRecord => storeRecord.MethodCalls)) {
                    // Each stored sample goes back to the pool; the current sample is only cleared
                    // and stays in use.
                    storedSample.Free();
                }
                _storedSamples.Clear();
                _currentSample.Reset();
            }
            lock(_namespaces) {
                _namespaces.Clear();
            }
        }

        public void CleanClient(string newNamespaceFilter)
        {
            PriroraAssert.Assert(newNamespaceFilter != null);

            // Calls made while sampling is stopped are not counted, and their names are not
            // remembered.
            if(!CopyConnection) {
                return;
            }

            lock(_lock) {
                _currentSample.RebuildOutline(newNamespaceFilter);
            }
            lock(_namespaces) {
                if(!_namespaces.Contains(newNamespaceFilter)) {
                    _namespaces.Add(newNamespaceFilter);
                }
            }
        }

        public string[] ListStream
        {
            get
            {
                lock(_namespaces) {
                    return _namespaces.ToArray();
                }
            }
        }

        public Dictionary<DateTime, uint> CloneOutline(string filter, out string namespaceFilter)
        {
            var grouper = new Grouper
                              {
                                  filter = filter
                              };
            PriroraAssert.Assert(grouper.filter != null);
            // Example: with names "A.Load" and "B.Save", the filter "Save" selects "B.Save". The
            // filter "X" matches nothing, so namespaceFilter is empty and the result is an empty
            // dictionary. When several names match, the first one the set yields is used.
            grouper.namespaceFilter = ListStream.FirstOrDefault(grouper.MatchesFilter);
            if(grouper.namespaceFilter == null) {
                namespaceFilter = String.Empty;
                return new Dictionary<DateTime, uint>();
            }
            namespaceFilter = grouper.namespaceFilter;
            Dictionary<DateTime, uint> counts;
            lock(_lock) {
                // Each stored record becomes one entry, mapping its timestamp to the chosen name's
                // count, which is 0 if that interval had no such call. The current sample, which
                // is not yet stored, is left out.
                counts = _storedSamples.ToDictionary(
                    record => record.Timestamp,
                    grouper.CountCalls
                    );
            }
            return counts;
        }

        private void TakeSample()
        {
            lock(_lock) {
                var oldSample = _currentSample;
                _currentSample = PartitionInfoMethodTree.FreeNode();
                // The record is stamped when its interval closes, so each count covers the
                // interval ending at that timestamp.
                var sample = new StoreRecord(DateTime.Now, oldSample);
                _storedSamples.Add(sample);
            }
        }

        private void SamplingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try {
                ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
                TakeSample();
            } catch(Exception ex) {
                // Exceptions are logged and not rethrown.
                Trace.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }finally {
                ThreadManager.ClearDebugName();
            }
        }

        private class StoreRecord
        {
            private readonly DateTime _timestamp;
            private readonly PartitionInfoMethodTree _methodCalls;

            public StoreRecord(DateTime timestamp, PartitionInfoMethodTree methodCalls)
            {
                this._timestamp = timestamp;
                this._methodCalls = methodCalls;
            }
            public DateTime Timestamp
            {
                get { return _timestamp; }
            }
            public PartitionInfoMethodTree MethodCalls
            {
                get { return _methodCalls; }
            }
        }

        /// <summary>
        /// Holds the filter and the chosen name so that MatchesFilter and CountCalls can be passed
        /// as method groups to FirstOrDefault and ToDictionary.
        /// </summary>
        private sealed class Grouper
        {
            public string filter;
            public string namespaceFilter;

            public bool MatchesFilter(string candidate)
            {
                // An ordinal, case-sensitive substring test.
                return candidate.Contains(filter);
            }

            public uint CountCalls(StoreRecord record)
            {
                return record.MethodCalls.PublishDatabase(namespaceFilter);
            }
        }
    }
}

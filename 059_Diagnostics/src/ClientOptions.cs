using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// All the client specific options.
    /// </summary>
    internal sealed class ClientOptions
    {
        /// <summary>
        /// The trace source used to report sampling problems.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource samplingTraceSource = new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler", true);

        /// <summary>
        /// The timer that triggers the sampling.
        /// </summary>
        private readonly System.Timers.Timer samplingTimer;

        /// <summary>
        /// The collected samples.
        /// </summary>
        private readonly List<ConfigTree> sampleList = new List<ConfigTree>();

        /// <summary>
        /// Guards the pending sample.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// All data sources that were used to add data.
        /// </summary>
        private readonly HashSet<string> dataSources = new HashSet<string>();

        /// <summary>
        /// The sampling period in milliseconds.
        /// </summary>
        private uint millisecondsSamplingPeriod;

        /// <summary>
        /// The sample currently being filled.
        /// </summary>
        private ImageContext pendingSample = ImageContext.ExtractQueue();

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientOptions"/> class.
        /// </summary>
        /// <param name="millisecondsSamplingPeriod">The milliseconds sampling period.</param>
        public ClientOptions(uint millisecondsSamplingPeriod)
        {
            // The period is stored before the timer is built so the getter and the timer interval
            // always start out equal.
            this.millisecondsSamplingPeriod = millisecondsSamplingPeriod;
            this.samplingTimer = new System.Timers.Timer(this.millisecondsSamplingPeriod);
            // AutoReset keeps the timer firing every period until StopSampling is called, so one
            // sample is taken per period.
            this.samplingTimer.AutoReset = true;
            // Elapsed runs on a thread-pool thread, so everything the handler touches must be
            // guarded by the locks used below.
            this.samplingTimer.Elapsed += new ElapsedEventHandler(this.SamplingTimer_Elapsed);
        }

        /// <summary>
        /// Gets or sets the sampling period in milliseconds.
        /// </summary>
        /// <value>The sampling period in milliseconds.</value>
        public uint SamplingPeriod
        {
            get
            {
                return this.millisecondsSamplingPeriod;
            }
            set
            {
                // Setting the same period again returns early, so a running timer is not stopped
                // and restarted for nothing.
                if (value == this.millisecondsSamplingPeriod)
                {
                    return;
                }

                // The field is updated first so that a restart below picks up the new interval.
                this.millisecondsSamplingPeriod = value;

                // store the state as changing the sampling rate enabled the timer if it was disabled.
                bool oldSamplingState = this.IsSampling;

                // if we were sampling
                if (oldSamplingState)
                {
                    // block sampling so we don't start sampling with a wrong sample size
                    this.StopSampling();
                }

                // set the interval
                this.samplingTimer.Interval = this.millisecondsSamplingPeriod;

                // if we were sampling
                if (oldSamplingState)
                {
                    // start sampling again with the correct rate
                    this.StartSampling();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ClientOptions"/> is sampling.
        /// </summary>
        /// <value><c>true</c> if sampling; otherwise, <c>false</c>.</value>
        public bool IsSampling
        {
            get
            {
                return this.samplingTimer.Enabled;
            }
        }

        /// <summary>
        /// Starts the sampling.
        /// </summary>
        /// <returns>Returns true if started, otherwise false (already started).</returns>
        public bool StartSampling()
        {
            if (this.IsSampling)
            {
                return false;
            }

            this.samplingTimer.Start();
            
            return true;
        }

        /// <summary>
        /// Stops the sampling.
        /// </summary>
        /// <returns>Returns true if stopped, otherwise false (already stopted).</returns>
        public bool StopSampling()
        {
            if (!this.IsSampling)
            {
                return false;
            }

            this.samplingTimer.Stop();
            
            return true;
        }

        /// <summary>
        /// Clears this instance samples but maintains any other configuration.
        /// </summary>
        public void Clear()
        {
            // The sample list lock is taken before the pending-sample lock; any other code that
            // holds both must use the same order to avoid deadlock.
            lock (this.sampleList)
            {
                // Each stored sample is freed before the list is emptied, because the list holds
                // the only references to them here.
                foreach (ImageContext d in this.sampleList.Select(q => q.MethodCalls))
                {
                    d.Free();
                }

                this.sampleList.Clear();
                lock (this.syncRoot)
                {
                    // The pending sample is freed and replaced, so the timer fills a fresh object
                    // after a clear.
                    this.pendingSample.Free();
                    this.pendingSample = ImageContext.ExtractQueue();
                }
            }

            lock (this.dataSources)
            {
                this.dataSources.Clear();
            }
        }

        /// <summary>
        /// Sets the data source to gather samples from, is not added to the pending sources.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <returns><c>true</c> if sampling and the data source was set; otherwise, <c>false</c>.</returns>
        public bool SetDataSourceForPendingSample(string dataSource)
        {
            // Calls made while the timer is stopped are ignored and the source is not recorded, so
            // DataSources only lists sources seen during sampling.
            if (!this.IsSampling)
            {
                return false;
            }

            lock (this.syncRoot)
            {
                this.pendingSample.ResolveDirectory(dataSource);
            }

            lock (this.dataSources)
            {
                // The Contains check is redundant with HashSet.Add, which already ignores
                // duplicates; either way each source appears once.
                if (!this.dataSources.Contains(dataSource))
                {
                    this.dataSources.Add(dataSource);
                }
            }

            return true;
        }

        /// <summary>
        /// Used to supply the list of all sources that were used to add data via <see cref="SetDataSourceForPendingSample"/>
        /// </summary>
        /// <value>The data sources.</value>
        public string[] DataSources
        {
            get
            {
                string[] result;
                lock (this.dataSources)
                {
                    // A copy is returned so callers can enumerate it without holding the lock.
                    result = this.dataSources.ToArray<string>();
                }

                return result;
            }
        }

        /// <summary>
        /// Returns all collected samples filtering on those that match the datasource given.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="actualSource">The actual source.</param>
        /// <returns>The call counts of the matching source by sample timestamp.</returns>
        public Dictionary<DateTime, uint> GetSamplesForDataSource(string dataSource, out string actualSource)
        {
            // Matching is by substring and the first hit wins, e.g. "Feed" matches "PriceFeed" if
            // that source was recorded first; set order is not guaranteed.
            string matchingSource = this.DataSources.FirstOrDefault(s => s.Contains(dataSource));
            if (matchingSource == null)
            {
                // With no match the caller gets an empty source name and an empty dictionary,
                // never null.
                actualSource = String.Empty;
                return new Dictionary<DateTime, uint>();
            }

            actualSource = matchingSource;
            // Samples that share a timestamp are merged, with their counts added together; this
            // read is done under the sample list lock.
            lock (this.sampleList)
            {
                return this.sampleList.GroupBy(t => t.Timestamp).ToDictionary(g => g.Key, g => g.Aggregate(0u, (total, t) => total + t.MethodCalls.FindMenu(matchingSource)));
            }
        }

        /// <summary>
        /// Performs the actual sampling work
        /// </summary>
        private void Sample()
        {
            ImageContext sourceClone;
            lock (this.syncRoot)
            {
                // take the pending sample and start a new one
                sourceClone = this.pendingSample;
                // The pending sample is swapped under the lock so writers never add to a sample
                // already moved into the list.
                this.pendingSample = ImageContext.ExtractQueue();
            }

            // record the sample and add it to the list
            var sampleRecord = new ConfigTree(DateTime.Now, sourceClone);
            // The add happens on the timer thread under the list lock, the same lock Clear takes.
            lock (this.sampleList)
            {
                this.sampleList.Add(sampleRecord);
            }
        }

        /// <summary>
        /// Called when the sampling timer elapsed.
        /// Performs sampling duties.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void SamplingTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            try
            {
                Utils.StoreEventArgsStubLoader.SplitStore("MethodCallFreq.SamplingTimerElapsed");

                // Exceptions are traced here because an exception escaping an Elapsed handler is
                // swallowed by System.Timers.Timer.
                this.Sample();
            }
            catch (Exception ex)
            {
                samplingTraceSource.TraceEvent(
                    TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                // The finally pairs with the call above so it runs even when sampling throws.
                Utils.StoreEventArgsStubLoader.DisconnectDialog();
            }
        }
    }
}

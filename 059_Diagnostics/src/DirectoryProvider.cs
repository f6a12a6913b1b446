/*
 * A repeating timer closes off the current TemplateResolver on each tick, stores it with a
 * timestamp as a DomainTable in samples and puts a fresh resolver in its place. While the timer
 * runs, ClearContext passes each method name to the current resolver and also adds it to a set of
 * known names. DeleteImage picks one known name by substring and reads one value per stored sample
 * for it. Separate locks guard current, samples and knownMethods, and GenerateMenuItem frees
 * everything and starts over with an empty resolver.
 */
namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Timers;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Takes samples of the recorded method calls at a fixed interval.
    /// </summary>
    internal sealed class DirectoryProvider
    {
        /// <summary>
        /// Closed-off resolvers in the order the timer produced them; every access locks on the
        /// list itself.
        /// </summary>
        private readonly List<DomainTable> samples = new List<DomainTable>();

        /// <summary>
        /// Guards only reads and swaps of current, so recording a call never waits behind work on
        /// the samples list.
        /// </summary>
        private readonly object currentLock = new object();

        private uint interval;

        private readonly Timer samplingTimer;

        private TemplateResolver current = TemplateResolver.PublishProject();

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MethodCallFrequencyProfiler");

        private readonly HashSet<string> knownMethods = new HashSet<string>();

        public DirectoryProvider(uint interval)
        {
            this.interval = interval;
            // The interval is in milliseconds, and zero makes the Timer constructor throw.
            // AutoReset keeps it firing every period, but it stays stopped until AddDockingPane is
            // called.
            this.samplingTimer = new Timer(this.interval) { AutoReset = true };
            this.samplingTimer.Elapsed += this.OnSamplingTimerElapsed;
        }

        public uint EnableDisk
        {
            get { return this.interval; }
            set
            {
                // An unchanged value returns early, so a running timer is not restarted.
                if (this.interval == value)
                {
                    return;
                }

                this.interval = value;
                // A running timer is stopped around the change and started again afterwards, while
                // a stopped timer stays stopped.
                var wasRunning = this.AddOutline;
                if (wasRunning)
                {
                    this.UpdateTreeNode();
                }

                this.samplingTimer.Interval = this.interval;
                if (wasRunning)
                {
                    this.AddDockingPane();
                }
            }
        }

        public bool AddOutline
        {
            get { return this.samplingTimer.Enabled; }
        }

        public bool AddDockingPane()
        {
            // Returns false when the timer is already running, so the caller can tell whether this
            // call started it.
            if (this.AddOutline)
            {
                return false;
            }

            this.samplingTimer.Start();
            return true;
        }

        public bool UpdateTreeNode()
        {
            if (!this.AddOutline)
            {
                return false;
            }

            this.samplingTimer.Stop();
            return true;
        }

        public void GenerateMenuItem()
        {
            lock (this.samples)
            {
                // Every stored resolver is freed before the list is emptied, and then current is
                // freed and replaced under its own lock.
                foreach (var calls in this.samples.Select(sample => sample.MethodCalls))
                {
                    calls.Free();
                }

                this.samples.Clear();
                lock (this.currentLock)
                {
                    this.current.Free();
                    this.current = TemplateResolver.PublishProject();
                }
            }

            lock (this.knownMethods)
            {
                this.knownMethods.Clear();
            }
        }

        public bool ClearContext(string methodName)
        {
            // Nothing is recorded while sampling is stopped; the false result tells the caller so.
            if (!this.AddOutline)
            {
                return false;
            }

            lock (this.currentLock)
            {
                this.current.CleanFunction(methodName);
            }

            lock (this.knownMethods)
            {
                if (!this.knownMethods.Contains(methodName))
                {
                    this.knownMethods.Add(methodName);
                }
            }

            return true;
        }

        public string[] OrderAspect
        {
            get
            {
                // Return a copy of a set of known Method names
                lock (this.knownMethods)
                {
                    // Callers get a snapshot array and can enumerate it without holding the lock.
                    return this.knownMethods.ToArray();
                }
            }
        }

        public Dictionary<DateTime, uint> DeleteImage(
            string search, out string methodName)
        {
            // The search runs over a snapshot of the names and is case-sensitive. With several
            // matches, the winner follows HashSet enumeration order, which isn't defined. No match
            // gives an empty name and an empty dictionary.
            var match = this.OrderAspect.FirstOrDefault(name => name.Contains(search));
            if (match == null)
            {
                methodName = string.Empty;
                return new Dictionary<DateTime, uint>();
            }

            methodName = match;
            lock (this.samples)
            {
                // ToDictionary throws if two samples carry the same timestamp.
                return this.samples.ToDictionary(
                    sample => sample.userDataMap, 
                    sample => sample.MethodCalls.JoinMemory(match));
            }
        }

        private void TakeSample()
        {
            TemplateResolver calls;
            // The swap happens under currentLock, so each ClearContext call lands in exactly one
            // resolver, either the one being closed or its replacement. The closed one is added to
            // samples only after currentLock is released.
            lock (this.currentLock)
            {
                calls = this.current;
                this.current = TemplateResolver.PublishProject();
            }

            var sample = new DomainTable(DateTime.Now, calls);
            lock (this.samples)
            {
                this.samples.Add(sample);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler catches and
        /// logs every exception itself. The finally block runs UpdateDirectory after JoinMemory
        /// even when sampling throws.
        /// </summary>
        private void OnSamplingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ToolboxList.JoinMemory("MethodCallFreq.SamplingTimerElapsed");
                this.TakeSample();
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                ToolboxList.UpdateDirectory();
            }
        }
    }
}

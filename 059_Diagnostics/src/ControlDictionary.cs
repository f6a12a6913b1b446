using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>Measures dispatcher latency for each priority by means of timers.</summary>
    internal class ControlDictionary
    {
        /// <summary>Gets the dispatcher being measured.</summary>
        readonly Dispatcher dispatcher;

        /// <summary>Initializes a new instance of the <see cref="ControlDictionary"/> class.</summary>
        /// <param name="parent">The parent XML node container.</param>
        /// <param name="dispatcher">The dispatcher to measure.</param>
        /// <param name="unused">Not used.</param>
        public ControlDictionary(ToolbarScope parent, Dispatcher dispatcher, int unused = 0)
        {
            // The dispatcher must be stored before SetupTimers runs, since SetupTimers reads it
            // and returns early when it is null.
            this.dispatcher = dispatcher;
            parent.UnregisterNode(new XmlFileTree("Show", "Show useful stats from Dispatcher latency test", ShowStats));
            parent.UnregisterNode(new XmlFileTree("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats));
            // A null dispatcher still registers both commands, but the token table stays empty, so
            // Show prints nothing and Clear does nothing.
            SetupTimers();
        }

        /// <summary>The dictionary between queue type and latency tick token.</summary>
        readonly Dictionary<DispatcherPriority, ConditionToken> tokens = new Dictionary<DispatcherPriority, ConditionToken>();

        /// <summary>Sets up measurements for timer operations.</summary>
        void SetupTimers()
        {
            if (dispatcher == null)
            {
                return;
            }

            // Test possible underlying Dispatcher queues
            foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
            {
                // Avoid some problematic and unused queues
                if (priority == DispatcherPriority.Invalid || priority == DispatcherPriority.Inactive)
                {
                    // Invalid and Inactive are excluded because an operation at those priorities
                    // is never processed, so a timer there would never tick.
                    continue;
                }

                var latencyToken = new ConditionToken();

                // There is one timer per remaining priority, and each tick at that priority feeds
                // only its own token through Tag.
                var timer = new DispatcherTimer(priority, dispatcher)
                {
                    // Use 10ms resolution for timer to minimize operation introduced by timer triggering itself
                    Interval = TimeSpan.FromMilliseconds(10),
                    IsEnabled = true,
                    Tag = latencyToken
                };

                // The timers are never stopped or unsubscribed, so they keep ticking for the
                // lifetime of the dispatcher.
                timer.Tick += OnTick;
                // Add throws on a duplicate key, and this call relies on each enum value being
                // visited only once.
                tokens.Add(priority, latencyToken);
            }
        }

        /// <summary>Measure a latency tick's period.</summary>
        /// <param name="sender">The timer firing the action.</param>
        /// <param name="e">The arguments for this event.</param>
        void OnTick(object sender, EventArgs e)
        {
            try
            {
                // This is paired with the call in the finally block, so the end marker runs even
                // if recording the timestamp throws.
                ProjectStream.CloneOptions("DispatcherTest.MyTick");

                // 1. Store tick timestamp
                var timer = sender as DispatcherTimer;
                if (timer != null)
                {
                    var tick = timer.Tag as ConditionToken;
                    if (tick != null)
                    {
                        // The Stopwatch timestamp is in Stopwatch.Frequency units, not in TimeSpan
                        // ticks.
                        tick.SelectDomain(Stopwatch.GetTimestamp());
                    }
                }
            }
            finally
            {
                ProjectStream.CopyComponent();
            }
        }

        /// <summary>An add-in that prints stats for each Dispatcher queue.</summary>
        void ShowStats()
        {
            foreach (var pair in tokens)
            {
                Console.WriteLine("{0} {1}", pair.Key, pair.Value);
            }
        }

        /// <summary>An add-in that resets instrumentation's statistics.</summary>
        void ClearStats()
        {
            foreach (var pair in tokens)
            {
                pair.Value.TestNetwork();
            }
        }

        /// <summary>A class that measures latency between instances of an event or action.</summary>
        class ConditionToken
        {
            /// <summary>The timestamp of the last event.</summary>
            private long lastTimestamp;

            /// <summary>The cumulative latency.</summary>
            private long totalLatency;

            /// <summary>Maintain a rolling average of this many measurements.</summary>
            private const int RollingCount = 100;

            /// <summary>The queue of measurements to average.</summary>
            private Queue<long> rolling = new Queue<long>();

            /// <summary>The number of measurements taken.</summary>
            private int count;

            /// <summary>The shortest measured latency between occurences of the event.</summary>
            private long minLatency = long.MaxValue;

            /// <summary>The longest measured latency between occurences of the event.</summary>
            private long maxLatency = long.MinValue;

            /// <summary>Gets the longest measured latency between occurences of the event.</summary>
            public long ToggleImage => maxLatency;

            /// <summary>Updates the statistics.</summary>
            /// <param name="timestamp">The timestamp of the latest event.</param>
            public void SelectDomain(long timestamp)
            {
                // Ignore first tick (the very first time a tick occurs when a measurement does not exist
                // how long it has been since the last tick. Thus you get a large statistical outlier.)
                if (this.lastTimestamp != 0)
                {
                    // The latency is the gap between consecutive ticks, so for a 10ms timer a
                    // value of about 10ms means no extra delay.
                    long latency = timestamp - this.lastTimestamp;

                    if (latency < minLatency)
                    {
                        minLatency = latency;
                    }

                    if (latency > maxLatency)
                    {
                        maxLatency = latency;
                    }

                    // Lifetime
                    totalLatency += latency;
                    this.count++;

                    // Rolling
                    this.rolling.Enqueue(latency);

                    // The queue keeps at most the 100 newest samples, and the oldest one is
                    // dropped once a 101st sample arrives.
                    if (this.rolling.Count > RollingCount)
                    {
                        this.rolling.Dequeue();
                    }
                }

                // Advance timestamp
                this.lastTimestamp = timestamp;
            }

            /// <summary>Resets statistics to begin retesting.</summary>
            public void TestNetwork()
            {
                // The rolling queue and lastTimestamp are not reset here, so the rolling average
                // and the next latency still include data from before the reset.
                minLatency = long.MaxValue;
                maxLatency = long.MinValue;
                totalLatency = 0;
                this.count = 0;
            }

            /// <summary>Convert to a friendly string for console output.</summary>
            /// <returns>The minimum, maximum, and average tick latencies.</returns>
            public override string ToString()
            {
                // Until the first latency is measured, Min and Max print their long.MaxValue and
                // long.MinValue sentinels.
                return "Min:" + OptionsOptions.RemoveImage(minLatency)
                    + "  Max:" + OptionsOptions.RemoveImage(maxLatency)
                    + "  Lifetime average:" + OptionsOptions.RemoveImage(this.count == 0 ? 0 : totalLatency / this.count)
                    + "  Rolling average:" + OptionsOptions.RemoveImage(this.rolling.Count == 0 ? 0 : rolling.Sum() / this.rolling.Count);
            }
        }
    }
}

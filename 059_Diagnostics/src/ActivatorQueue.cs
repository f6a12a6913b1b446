/*
 * Measures how promptly the WPF Dispatcher services each priority level. For every
 * DispatcherPriority except Invalid and Inactive, a DispatcherTimer with a 10 ms interval is
 * created on the given dispatcher, and each timer carries its own LatencyStats in Tag. Each Tick
 * passes a Stopwatch timestamp to that object, which records the gap since the previous tick. The
 * constructor passes two commands, Show and Clear, to commands.ProcessMenuItem, wired to ShowStats
 * and ClearStats, which print or reset every per-priority record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal class ActivatorQueue
    {
        class LatencyStats
        {
            const int RollingWindowSize = 100;

            long lastTimestamp;
            long total;
            int count;

            long min = long.MaxValue;
            long max = long.MinValue;
            Queue<long> recent = new Queue<long>();

            public long Max { get { return max; } }

            public void AddTick( long timestamp )
            {
                // A lastTimestamp of 0 marks that no tick has been seen yet, so the first call
                // only stores its timestamp; e.g. ticks at 1000, 1100 and 1250 give deltas 100 and
                // 150, so min is 100, max 150, total 250 and count 2.
                if ( lastTimestamp != 0 )
                {
                    long delta = timestamp - lastTimestamp;

                    if ( delta < min ) min = delta;
                    if ( delta > max ) max = delta;

                    total += delta;
                    count += 1;

                    recent.Enqueue( delta );

                    // Keeps only the latest 100 deltas for the rolling average; the 101st enqueue
                    // drops the oldest.
                    if ( recent.Count > RollingWindowSize )
                        recent.Dequeue();
                }

                lastTimestamp = timestamp;
            }

            /// <summary>
            /// Only the lifetime figures are cleared; the rolling queue and lastTimestamp keep
            /// their values, so the rolling average keeps its history and the next tick still
            /// produces a delta.
            /// </summary>
            public void Reset()
            {
                min = long.MaxValue;
                max = long.MinValue;
                total = 0;
                count = 0;
            }

            public override string ToString()
            {
                // The rolling sum is divided by the number of samples held, at most the window
                // size. Min and Max print
                // their sentinel values until a second tick arrives.
                return string.Format( "Min:{0}  Max:{1}  Lifetime average:{2}  Rolling average:{3}", EditorStream.RebuildDeployment( min ), EditorStream.RebuildDeployment( max ), EditorStream.RebuildDeployment( count == 0 ? 0 : total / count ), EditorStream.RebuildDeployment( recent.Count == 0 ? 0 : recent.Sum() / recent.Count ) );
            }
        }

        /// <summary>
        /// Holds one LatencyStats per timer priority, filled once by CreateTimers and walked by
        /// ShowStats and ClearStats.
        /// </summary>
        readonly Dictionary<DispatcherPriority, LatencyStats> stats = new Dictionary<DispatcherPriority, LatencyStats>();

        readonly Dispatcher dispatcher = null;

        public ActivatorQueue(ToolboxOptions commands, Dispatcher dispatcher, int unused = 0)
        {
            this.dispatcher = dispatcher;

            commands.ProcessMenuItem( new BitmapToken( "Show", "Show useful stats from Dispatcher latency test",  ShowStats ) );
            commands.ProcessMenuItem( new BitmapToken( "Clear", "Clear (reset) Dispatcher latency test stats",  ClearStats ) );

            CreateTimers();
        }

        void CreateTimers()
        {
            // With no dispatcher, no timers are made and the dictionary stays empty, so Show
            // prints nothing.
            if ( dispatcher != null )
            {
                foreach ( DispatcherPriority p in System.Enum.GetValues(typeof(DispatcherPriority))  )
                {
                    if ( p != DispatcherPriority.Invalid && p != DispatcherPriority.Inactive )
                    {
                        LatencyStats priorityStats = new LatencyStats();
                        DispatcherTimer timer = new DispatcherTimer( p, dispatcher ) { Interval = System.TimeSpan.FromMilliseconds( 10 ), IsEnabled = true, Tag = priorityStats };
                        timer.Tick += OnTimerTick;

                        stats.Add( p, priorityStats );
                    }
                }
            }
        }

        void OnTimerTick(object sender, System.EventArgs e)
        {
            try
            {
                ActivityHelper.ReducePane( "DispatcherTest.MyTick" );

                DispatcherTimer dt = sender as DispatcherTimer;
                if ( dt != null )
                {
                    // The stats object travels in the timer's Tag, so this one shared handler
                    // serves every priority.
                    LatencyStats tt = dt.Tag as LatencyStats;
                    if ( tt != null )
                    {
                        tt.AddTick( System.Diagnostics.Stopwatch.GetTimestamp() );
                    }
                }
            }
            finally
            {
                // Running in finally makes this call follow the ReducePane call above even when
                // recording throws.
                ActivityHelper.ViewEmulator();
            }
        }

        void ShowStats()
        {
            foreach ( var kvp in this.stats )
            {
                System.Console.WriteLine( "{0} {1}", kvp.Key, kvp.Value );
            }
        }

        void ClearStats()
        {
            foreach ( var kvp in this.stats )
            {
                kvp.Value.Reset();
            }
        }
    }
}

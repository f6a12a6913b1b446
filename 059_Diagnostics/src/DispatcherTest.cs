/*
 * Measures how evenly DispatcherTimer ticks arrive at each dispatcher priority. The constructor
 * registers Show and Clear commands, then starts one 10 ms timer per priority except Invalid and
 * Inactive. Each timer carries its own LatencyStats in Tag, and the same object is stored in the
 * stats dictionary under that priority. A shared tick handler records a Stopwatch timestamp into
 * the tagged stats. The gap between consecutive ticks feeds min, max, lifetime and rolling
 * averages. Show prints one line per priority and Clear resets them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	internal class DispatcherTest
	{
		private readonly Dispatcher dispatcher;

		private readonly Dictionary<DispatcherPriority, LatencyStats> stats = new Dictionary<DispatcherPriority, LatencyStats>();

		public DispatcherTest( CmdLevel cmdLevel, Dispatcher dispatcher, int reserved = 0 )
		{
			this.dispatcher = dispatcher;

			cmdLevel.AddCmd( new Cmd( "Show", "Show useful stats from Dispatcher latency test", ShowStats ) );
			cmdLevel.AddCmd( new Cmd( "Clear", "Clear (reset) Dispatcher latency test stats", ClearStats ) );

			StartTimers();
		}

		private void StartTimers()
		{
			// With no dispatcher, no timers start, the dictionary stays empty and Show prints
			// nothing.
			if( dispatcher == null )
				return;

			foreach( DispatcherPriority priority in Enum.GetValues( typeof( DispatcherPriority ) ) )
			{
				if( priority != DispatcherPriority.Invalid
					&& priority != DispatcherPriority.Inactive
				)
				{
					var latencyStats = new LatencyStats();

					// Tag links each timer to its own stats, so one handler serves every priority.
					new DispatcherTimer
						(
							priority,
							dispatcher
						)
						{
							Interval = TimeSpan.FromMilliseconds( 10 ),
							IsEnabled = true,
							Tag = latencyStats
						}.Tick += OnTimerTick;

					stats.Add( priority, latencyStats );
				}
			}
		}

		private void OnTimerTick( object sender, EventArgs e )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "DispatcherTest.MyTick" );

				var timer = sender as DispatcherTimer;
				if( timer != null )
				{
					var latencyStats = timer.Tag as LatencyStats;
					if( latencyStats != null )
						latencyStats.AddTimestamp( Stopwatch.GetTimestamp() );
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private void ShowStats()
		{
			foreach( var kvp in stats )
				Console.WriteLine( "{0} {1}", kvp.Key, kvp.Value );
		}

		private void ClearStats()
		{
			foreach( var kvp in stats )
				kvp.Value.Reset();
		}

		private class LatencyStats
		{
			private const int RollingWindowSize = 100;

			private long lastTimestamp;

			private long min = Int64.MaxValue;
			private long max = Int64.MinValue;

			private long total;

			private int count;

			private Queue<long> recent = new Queue<long>();

			public long Max { get { return max; } }

			public void AddTimestamp( long timestamp )
			{
				// A zero lastTimestamp means no earlier tick, so the first call only sets the
				// baseline. For example, ticks at 1000, 1150 and 1290 yield deltas of 150 and 140.
				if( this.lastTimestamp != 0 )
				{
					var delta = timestamp - this.lastTimestamp;

					if( delta < min )
						min = delta;

					if( delta > max )
						max = delta;

					total += delta;

					++count;

					recent.Enqueue( delta );
					// Keeps at most the latest 100 deltas; the 101st pushes out the oldest.
					if( recent.Count > RollingWindowSize )
						recent.Dequeue();
				}

				this.lastTimestamp = timestamp;
			}

			/// <summary>
			/// The rolling window and lastTimestamp are left as they are. The next tick still
			/// yields a delta against the tick before the reset, and the rolling average keeps the
			/// earlier deltas.
			/// </summary>
			public void Reset()
			{
				min = Int64.MaxValue;
				max = Int64.MinValue;
				total = 0;
				count = 0;
			}

			public override string ToString()
			{
				// Before any delta, min and max print the converted Int64 extremes. Averages use
				// integer division: total 290 over count 2 gives 145 ticks.
				return  "Min:"               + StopwatchHelperFunctions.TimestampTicksToMilliseconds( min )
					    + "  Max:"               + StopwatchHelperFunctions.TimestampTicksToMilliseconds( max )
					    + "  Lifetime average:"  + StopwatchHelperFunctions.TimestampTicksToMilliseconds( count == 0 ? 0 : total / count )
					    + "  Rolling average:"   + StopwatchHelperFunctions.TimestampTicksToMilliseconds( recent.Count == 0 ? 0 : recent.Sum() / recent.Count );
			}
		}
	}
}

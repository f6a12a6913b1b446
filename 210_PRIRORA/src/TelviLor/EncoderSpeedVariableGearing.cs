/*
 * Estimates an encoder's speed in turns per second from the deltas reported to it, and turns that
 * speed into gearing factors. AddDelta queues deltas no older than 50 ticks of
 * Environment.TickCount, merges deltas that arrive on the same tick, keeps a running sum and
 * recomputes the averaged rate under a lock. The two getters map the size of the latest rate onto
 * a scale factor and a whole-number repeat count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.TelviLor
{
    class SpeedMonitor
	{
		/// <summary>
		/// One queued sample: the summed counts received on a single TickCount value.
		/// </summary>
		private class DeltaEntry
		{
			private int delta;
			private int receivedTickCount;
			public int Delta
			{
				get {return this.delta;}
				set {this.delta = value;}
			}
			public int ReceivedTickCount
			{
				get {return this.receivedTickCount;}
				set {this.receivedTickCount = value;}
			}
		}
		private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("EncoderSpeedVariableGearing", System.Diagnostics.SourceLevels.Warning);
		private const double DeltaGearingScale = 0.75;
		private const double MaxGearingSpeed = 2.5;
		private const double UnityGearingSpeed = 0.4;
		private const double MinGearingSpeed = 0.1;
		private const double MaxSpeedGearing = 2d;
		private const double MinSpeedGearing = 0.4;
		private const double UpperUnitySpeed = 0.75;
		private const double MinScrollSpeed = 1d;
		private const double MaxScrollSpeed = 5d;
		private const int MaxScrollMultiplier = 5;
		private const int RateWindowTicks = 50;
		private readonly Queue<SpeedMonitor.DeltaEntry> entries = new Queue<SpeedMonitor.DeltaEntry>();
		private readonly object syncRoot = new object();
		/// <summary>
		/// Running total of Delta over every queued entry, kept in step on enqueue, merge and
		/// expiry.
		/// </summary>
		private int deltaSum;
		/// <summary>
		/// Most recently queued entry, so later deltas on the same tick are added to it instead of
		/// queued again; it is cleared when it expires.
		/// </summary>
		private SpeedMonitor.DeltaEntry lastEntry;
		private readonly int countsPerTurn;
		private double averagedRate;
		public SpeedMonitor(int countsPerTurn)
		{
			this.countsPerTurn = countsPerTurn;
		}
		public void AddDelta(int delta)
		{
			int tickCount = Environment.TickCount;
			lock (this.syncRoot)
			{
				while (this.entries.Count > 0)
				{
					SpeedMonitor.DeltaEntry oldestEntry = this.entries.Peek();
					// The unsigned difference stays correct when TickCount wraps from positive to
					// negative.
					if ((uint)(tickCount - oldestEntry.ReceivedTickCount) <= 50u)
					{
						break;
					}
					SpeedMonitor.DeltaEntry expiredEntry = this.entries.Dequeue();
					if (expiredEntry == this.lastEntry)
					{
						this.lastEntry = null;
					}
					this.deltaSum -= expiredEntry.Delta;
				}
				if (this.lastEntry != null && this.lastEntry.ReceivedTickCount == tickCount)
				{
					this.lastEntry.Delta += delta;
				}
				else
				{
					SpeedMonitor.DeltaEntry newEntry = new SpeedMonitor.DeltaEntry();
					newEntry.Delta = delta;
					newEntry.ReceivedTickCount = tickCount;
					this.entries.Enqueue(newEntry);
					this.lastEntry = newEntry;
				}
				this.deltaSum += delta;
				SpeedMonitor.DeltaEntry firstEntry = this.entries.Peek();
				uint window = (uint)(tickCount - firstEntry.ReceivedTickCount);
				double ratePerTick;
				if (window == 0u)
				{
					ratePerTick = 0.0;
				}
				else
				{
					// The first entry's delta arrived at the window start, so it is left out of
					// the counts moved over the window; deltas 4, 6 and 10 at ticks 100, 120 and
					// 140 give 16 counts over 40 ticks.
					int windowDeltaSum = this.deltaSum - firstEntry.Delta;
					ratePerTick = (double)windowDeltaSum / window;
					SpeedMonitor.traceSource.TraceEvent(TraceEventType.Verbose, "delta {0} at ticks {1} gives delta sum {2} during window of {3} ticks", new object[]
					{
						delta,
						tickCount,
						windowDeltaSum,
						window
					});
				}
				// Counts per millisecond times 1000, divided by counts per turn, gives turns per
				// second: 0.4 × 1000 / 200 = 2.
				this.averagedRate = ratePerTick * 1000.0 / (double)this.countsPerTurn;
			}
			SpeedMonitor.traceSource.TraceEvent(TraceEventType.Information, "Incoming delta {0} gives new averaged rate {1:F3} turns/s", new object[]
			{
				delta,
				this.averagedRate
			});
		}
		public double GetDeltaGearingMultiplier()
		{
			double speed = Math.Abs(this.averagedRate);
			double speedGearing;
			if (speed > 2.5)
			{
				speedGearing = 2.0;
			}
			else if (speed > 0.75)
			{
				// Each band meets its neighbours, with 2^0 = 1 at 0.75 and 2^1 = 2 at 2.5; speed
				// 1.625 gives √2 ≈ 1.414, so 1.061 overall.
				speedGearing = Math.Pow(2.0, (speed - 0.75) / 1.75);
			}
			else if (speed > 0.4)
			{
				speedGearing = 1.0;
			}
			else if (speed > 0.1)
			{
				// Falls from 1 at speed 0.4 to 0.4 at speed 0.1, so the overall result spans 0.3
				// to 1.5.
				speedGearing = Math.Pow(0.4, (0.4 - speed) / (0.4 - 0.1));
			}
			else
			{
				speedGearing = 0.4;
			}
			double overallGearing = speedGearing * 0.75;
			SpeedMonitor.traceSource.TraceEvent(TraceEventType.Verbose, "GetDeltaGearingMultiplier: Current speed {0} so speed gearing {1:F3}, returning overall {2:F3}", new object[]
			{
				speed,
				speedGearing,
				overallGearing
			});
			return overallGearing;
		}
		public int GetScrollCountMultiplier()
		{
			double speed = Math.Abs(this.averagedRate);
			int result;
			if (speed > 5.0)
			{
				result = 5;
			}
			else if (speed > 1.0)
			{
				// Rises from 1 at speed 1 to 5 at speed 5; speed 3 gives √5 ≈ 2.24, which
				// Convert.ToInt32 rounds to 2.
				result = Convert.ToInt32(Math.Pow(5.0, (speed - 1.0) / 4.0));
			}
			else
			{
				result = 1;
			}
			SpeedMonitor.traceSource.TraceEvent(TraceEventType.Verbose, "GetScrollCountMultiplier: Current speed {0} so returning gearing {1}", new object[]
			{
				speed,
				result
			});
			return result;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.TelviLor
{
    /// <summary>
    /// Keeps a record of the most recent changes to the encoder and
    /// provides access to information about the rate at which the
    /// encoder is changing.  This can then be used to calculate how to
    /// gear the speed of a fader or pan pot etc.
    /// </summary>
    internal class PaneConverterActivityQueue
    {
        /// <summary>
        /// The rate (in turns per second) below which a constant gearing multipler is applied
        /// </summary>
        private const double SlowSpeedLimit3 = 0.75;

        /// <summary>
        /// The rate (in turns per second) above which a constant gearing multipler is applied
        /// </summary>
        private const double HighSpeedLimit2 = 2.5;

        /// <summary>
        /// The rate (in turns per second) below which the minimum gearing multipler is applied
        /// </summary>
        private const double SlowSpeedLimit2 = 0.4;

        /// <summary>
        /// The minimum multiplier to apply for low speed gearing.
        /// </summary>
        private const double SlowSpeedMinimumMultiple = 0.4;

        /// <summary>
        /// The rate (in turns per second) below which the minimum gearing multipler is applied for the scroll count multiple
        /// </summary>
        private const double SlowSpeedLimit1 = 0.1;

        /// <summary>
        /// The maximum multiplier to apply for high speed gearing.
        /// </summary>
        private const double HighSpeedMaximumMuliple = 2.0;

        /// <summary>
        /// The rate (in turns per second) above which the minimum gearing multipler is applied
        /// </summary>
        private const double ScrollCountSpeedLimit2 = 1.0;

        /// <summary>
        /// The multiplier to apply to the base gearing value
        /// </summary>
        private const double FastSpeedGearing = 0.75;

        /// <summary>
        /// The rate (in turns per second) above which the maximum gearing multipler is applied
        /// </summary>
        private const double ScrollCountSpeedLimit1 = 5.0;

        /// <summary>
        /// The maximum scroll count multiplier to apply.
        /// </summary>
        private const int MaximumScrollCountMultiple = 5;

        /// <summary>
        /// The number of milliseconds of encoder history to consider.
        /// </summary>
        private const int EncoderChangeHistoryMilliseconds = 50;

        /// <summary>
        /// The divisor that scales the measured rate into turns per second.
        /// </summary>
        private readonly int durationMilliseconds;

        /// <summary>
        /// Oldest entry at the head; only entries at most 50 ms old stay after each call to
        /// OpenFile.
        /// </summary>
        private readonly Queue<EncoderHistoryItem> encoderHistory = new Queue<EncoderHistoryItem>();

        /// <summary>
        /// Contains the net sum of encoder changes for the duration that they are in the buffer.
        /// </summary>
        private int netEncoderChange;

        /// <summary>
        /// The averaged speed (in turns per second)
        /// </summary>
        private double encoderTurnsPerSecond;

        /// <summary>
        /// A recent encoder change event.  This lists the change along with the timestamp that it ocurred at.
        /// </summary>
        private EncoderHistoryItem currentHistoryItem;

        /// <summary>
        /// The object that is used as a lock when changing the encoder history and netEncoderCount/encoderTurnsPerSecond.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Information about an encoder change event.
        /// </summary>
        private class EncoderHistoryItem
        {
            /// <summary>
            /// The number of turns.
            /// </summary>
            private int delta;

            /// <summary>
            /// The system timestamp (from Environment.TickCount) that this change happened.
            /// </summary>
            private int receivedTickCount;

            /// <summary>
            /// The number of net encoder changes (i.e. the number of turns).
            /// </summary>
            public int Delta
            {
                get { return delta; }
                set { delta = value; }
            }

            /// <summary>
            /// The system timestamp (Environment.TickCount) when the event was recorded.
            /// </summary>
            public int ReceivedTickCount
            {
                get { return receivedTickCount; }
                set { receivedTickCount = value; }
            }
        }

        /// <summary>
        /// Initialises new instance of the PaneConverterActivityQueue class
        /// </summary>
        /// <param name="milliseconds">The duration in milliseconds that the encoder should be monitored.  After this time has passed, the encoder is assumed to have stopped moving.</param>
        public PaneConverterActivityQueue(int milliseconds)
        {
            // This value divides the rate, so zero or a negative value gives an infinite, NaN or
            // sign-flipped speed.
            durationMilliseconds = milliseconds;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource TraceSource = new PRIRORA.Severity.SeverityTraceSource("EncoderSpeedVariableGearing", SourceLevels.Warning);

        /// <summary>
        /// Called when the encoder state or position changes.  The delta parameter indicates the number of encoder detents that have changed.
        /// Changes received at the same tick count are aggregated.
        /// </summary>
        /// <param name="delta">The number of changes in the encoder track state or position that have occurred (e.g. -1 for left 1 step, 2 for right 2 steps).</param>
        public void OpenFile(int delta)
        {
            // The tick count is read outside the lock, so a caller waiting on the lock may add a
            // change whose timestamp is older than one already queued.
            var ticks = Environment.TickCount;
            lock (lockObject)
            {
                EncoderHistoryItem olderHistoryItem;
                while (encoderHistory.Count > 0)
                {
                    olderHistoryItem = encoderHistory.Peek();
                    // The unsigned cast keeps the age correct when Environment.TickCount wraps
                    // from int.MaxValue to int.MinValue, so entries are still expired after the
                    // wrap.
                    if ((uint)(ticks - olderHistoryItem.ReceivedTickCount) <= EncoderChangeHistoryMilliseconds)
                        break;

                    EncoderHistoryItem item = encoderHistory.Dequeue();
                    // The newest entry is cleared once it expires, so a later change at the same
                    // tick count starts a new entry instead of updating one that is no longer
                    // queued.
                    if (item == currentHistoryItem)
                        currentHistoryItem = null;
                    netEncoderChange -= item.Delta;
                }

                // Changes at the same tick are merged into the newest entry, so the queue never
                // holds two entries for one tick count.
                if (currentHistoryItem?.ReceivedTickCount == ticks)
                    currentHistoryItem.Delta += delta;
                else
                {
                    EncoderHistoryItem item = new EncoderHistoryItem { Delta = delta, ReceivedTickCount = ticks };
                    encoderHistory.Enqueue( item );
                    currentHistoryItem = item;
                }
                netEncoderChange += delta;

                // The queue is never empty here because the current change was just added or
                // merged.
                olderHistoryItem = encoderHistory.Peek();
                uint elapsedTicks = unchecked((uint)(ticks - olderHistoryItem.ReceivedTickCount));
                double averageTurnsPerSecond;
                // With a single tick of history there is no interval to divide by, so the rate is
                // treated as zero.
                if (elapsedTicks == 0)
                    averageTurnsPerSecond = 0.0;
                else
                {
                    // The oldest entry's delta is left out because it marks the start of the
                    // window; only changes after it count towards the rate over the elapsedTicks
                    // that follow.
                    int enocderNetTurns = netEncoderChange - olderHistoryItem.Delta;
                    averageTurnsPerSecond = enocderNetTurns / (double)elapsedTicks;
                    TraceSource.TraceEvent(TraceEventType.Verbose, "delta {0} at ticks {1} gives delta sum {2} during window of {3} ticks", delta, ticks, enocderNetTurns, elapsedTicks);
                }
                // The per-millisecond rate is scaled by 1000 / durationMilliseconds, so with 100
                // ms, 3 net detents over 30 ticks gives 0.1 * 1000 / 100 = 1.0 turns per second.
                encoderTurnsPerSecond = averageTurnsPerSecond * 1000.0 / durationMilliseconds;
            }
            TraceSource.TraceEvent(TraceEventType.Information, "Incoming delta {0} gives new averaged rate {1:F3} turns/s", delta, encoderTurnsPerSecond);
        }

        /// <summary>
        /// Calculates the multipler to apply to the encoder based on its speed during the last 1/20 of a second.
        /// </summary>
        /// <returns>The multiplier to apply</returns>
        public double InsertComponent()
        {
            // The sign of the rate is dropped so that turning either way gives the same gearing.
            double encoderTurnsPerSecond = Math.Abs(this.encoderTurnsPerSecond);
            double speedGearing;
            if (encoderTurnsPerSecond > HighSpeedLimit2)
                speedGearing = HighSpeedMaximumMuliple;
            else if (encoderTurnsPerSecond > SlowSpeedLimit3)
            {
                // Between the two limits the gearing rises from 1.0 to 2.0 along a power of two;
                // at 1.625 turns per second it is 2^0.5, about 1.414.
                speedGearing = Math.Pow(2.0, (encoderTurnsPerSecond - SlowSpeedLimit3) / (HighSpeedLimit2 - SlowSpeedLimit3));
            }
            else if (encoderTurnsPerSecond > SlowSpeedLimit2)
                speedGearing = 1.0;
            else if (encoderTurnsPerSecond > SlowSpeedLimit1)
                speedGearing = Math.Pow( SlowSpeedMinimumMultiple,
                                        ( (SlowSpeedMinimumMultiple - encoderTurnsPerSecond) / (SlowSpeedMinimumMultiple - SlowSpeedLimit1) ) );
            else
                speedGearing = SlowSpeedMinimumMultiple;

            // Every band is scaled by 0.75, so the result ranges from 0.3 to 1.5.
            double value = speedGearing * FastSpeedGearing;
            TraceSource.TraceEvent(TraceEventType.Verbose, "GetDeltaGearingMultiplier: Current speed {0} so speed gearing {1:F3}, returning overall {2:F3}", encoderTurnsPerSecond, speedGearing, value);
            return value;
        }

        /// <summary>
        /// Gets the number of times to repeat whatever it is that needs to be repeated
        /// </summary>
        /// <returns>The number of times to repeat an action</returns>
        public int JoinBitmap()
        {
            double encoderTurnsPerSecond = Math.Abs(this.encoderTurnsPerSecond);
            int scrollCount;
            if (encoderTurnsPerSecond > ScrollCountSpeedLimit1)
                scrollCount = MaximumScrollCountMultiple;
            else if (encoderTurnsPerSecond > ScrollCountSpeedLimit2)
                scrollCount = Convert.ToInt32(Math.Pow(MaximumScrollCountMultiple, (encoderTurnsPerSecond - ScrollCountSpeedLimit2) / (ScrollCountSpeedLimit1 - ScrollCountSpeedLimit2)));
            else
                scrollCount = 1;

            TraceSource.TraceEvent(TraceEventType.Verbose, "GetScrollCountMultiplier: Current speed {0} so returning gearing {1}", encoderTurnsPerSecond, scrollCount);
            return scrollCount;
        }
    }
}

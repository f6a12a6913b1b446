using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.Severity;

namespace PRIRORA.TelviLor
{
    /// <summary>
    /// Provides a method for tracking a rate something is changing at, returning a value
    /// which allows an observer to change its behaviour in response to the observed rate.
    /// </summary>
    internal class AccelerationToLogLinearTension
    {
        const double scalingFactor = 0.75;

        const double gradient = 1;

        const int shortWheelSize = 5;
        const int longWheelSize = 50;

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EncoderSpeedVariableGearing", SourceLevels.Warning);

        /// <summary>
        /// Sum of the incremental changes currently held in the history.
        /// </summary>
        int accumulatedValue;

        /// <summary>
        /// A queue containing the history of changes this tracker has witnessed.
        /// </summary>
        readonly Queue<TimestampedValue> history = new Queue<TimestampedValue>();

        TimestampedValue last;

        readonly object syncObject = new object();

        /// <summary>
        /// Size of the moving average.
        /// </summary>
        readonly int movingAverageDurationMs;

        double lastSpeed;

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="durationTicks">The period over which averaging occurs.</param>
        public AccelerationToLogLinearTension(int durationTicks)
        {
            movingAverageDurationMs = durationTicks;
        }

        /// <summary>
        /// Inform the tracker that a change has occurred.
        /// </summary>
        /// <param name="value">The change to record.</param>
        public void AddValue(int value)
        {
            int now = Environment.TickCount;

            lock (syncObject)
            {
                // delete oldest items
                while (history.Count > 0)
                {
                    TimestampedValue peekedItem = history.Peek();

                    // Unsigned cast keeps the age correct when Environment.TickCount wraps past
                    // int.MaxValue; entries up to longWheelSize ticks old are kept.
                    if ((uint)(now - peekedItem.ReceivedTickCount) <= longWheelSize)
                        break;

                    TimestampedValue expiredItem = history.Dequeue();

                    // Clears the consolidation target so a later value at the same tick cannot add
                    // to an item no longer in the history.
                    if (expiredItem == last)
                        last = null;

                    accumulatedValue -= expiredItem.Delta;
                }

                // Consolidate values at the same instant into one value
                if (last?.ReceivedTickCount == now)
                {
                    last.Delta += value;
                }
                else
                {
                    TimestampedValue newValue = new TimestampedValue {Delta = value, ReceivedTickCount = now};
                    history.Enqueue(newValue);
                    last = newValue;
                }

                accumulatedValue += value;

                TimestampedValue peek = history.Peek();
                // Unchecked subtraction with an unsigned result gives the right elapsed ticks even
                // across a TickCount wrap.
                uint timeInterval = unchecked((uint)(now - peek.ReceivedTickCount));
                double averagedRate;

                // A single entry, or all entries at the current tick, gives no measurable
                // interval, so the rate is treated as zero instead of dividing by zero.
                if (timeInterval == 0)
                {
                    averagedRate = 0;
                }
                else
                {
                    // The oldest entry's delta is left out because it arrived at the start of the
                    // window, so only changes made during the interval count towards the rate.
                    // Example: deltas 3 at tick 0 and 2 at tick 10 give 2 / 10 = 0.2 per tick.
                    int deltaSum = accumulatedValue - peek.Delta;

                    averagedRate = deltaSum / (double)timeInterval;
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        "delta {0} at ticks {1} gives delta sum {2} during window of {3} ticks",
                        value,
                        now,
                        deltaSum,
                        timeInterval
                    );
                }

                // Rescales per-tick rate by movingAverageDurationMs; a rate of 0.2 per tick with a
                // duration of 100 gives 2.0.
                lastSpeed = averagedRate * 1000d / movingAverageDurationMs;
            }

            traceSource.TraceEvent(TraceEventType.Information, "Incoming delta {0} gives new averaged rate {1:F3} turns/s", value, lastSpeed);
        }

        /// <summary>
        /// Returns a scaling factor to be multiplied with incremental changes in some quantity,
        /// based on the rate of change of the quantity.
        /// </summary>
        public double GetMultiplier()
        {
            // lastSpeed is read outside the lock, so a value written by a concurrent AddValue may
            // or may not be seen.
            double absLastSpeed = Math.Abs(lastSpeed);

            double speedGearing;

            if (absLastSpeed > 2.5)
            {
                speedGearing = 2;
            }
            else if (absLastSpeed > 0.75)
            {
                // Rises smoothly from 1 at speed 0.75 to 2 at speed 2.5, joining the flat bands on
                // both sides without a jump.
                speedGearing = Math.Pow(2, (absLastSpeed - 0.75) / 1.75);
            }
            else if (absLastSpeed > 0.4)
            {
                speedGearing = 1;
            }
            else if (absLastSpeed > 0.1)
            {
                // Falls from 1 at speed 0.4 to 0.4 at speed 0.1, so the curve is continuous with
                // the neighbouring bands.
                speedGearing = Math.Pow(.4, (0.4 - absLastSpeed) / (0.4 - 0.1));
            }
            else
            {
                speedGearing = 0.4;
            }

            // Result ranges from 0.3 at slow speeds to 1.5 at fast speeds.
            double totalGearing = speedGearing * scalingFactor;

            traceSource.TraceEvent(TraceEventType.Verbose, "GetDeltaGearingMultiplier: Current speed {0} so speed gearing {1:F3}, returning overall {2:F3}", absLastSpeed, speedGearing, totalGearing);
            return totalGearing;
        }

        public int GetCountMultiplier()
        {
            double absLastSpeed = Math.Abs(lastSpeed);
            int scrollGearing;

            if (absLastSpeed > 5)
            {
                scrollGearing = 5;
            }
            else if (absLastSpeed > 1)
            {
                // Grows from 1 at speed 1 to 5 at speed 5, rounded to the nearest whole count;
                // speed 3 gives about 2.24, so 2.
                scrollGearing = Convert.ToInt32(Math.Pow(5, (absLastSpeed - 1) / 4));
            }
            else
            {
                scrollGearing = 1;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, "GetScrollCountMultiplier: Current speed {0} so returning gearing {1}", absLastSpeed, scrollGearing);
            return scrollGearing;
        }

        class TimestampedValue
        {
            public int Delta { get; set; }
            public int ReceivedTickCount { get; set; }
        }
    }
}

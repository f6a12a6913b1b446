/*
 * Estimates rotary encoder speed from recent deltas and maps it to gearing factors.
 * NewEncoderDelta stamps each delta with Environment.TickCount, drops entries older than the reset
 * timeout, merges deltas arriving in the same tick and recomputes the speed from the queued sum.
 * Two getters turn the absolute speed into a continuous multiplier and an integer scroll count.
 * The queue, sum and speed are updated under mLock; the getters read mSpeed without it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.TelviLor
{
    class RegistrySettingsDriveConverter
    {
        /// <summary>
        /// Entries older than this many milliseconds are dropped, so the averaging span is set by
        /// this timeout rather than by the measurement window.
        /// </summary>
        private const int NOTCH_RESET_TIMEOUT_MS = 50;
        private const int MAX_GEARING_ROTATION_SPEED = 5; // How many rotations a second will result in gearing being at max.
        private const int MAX_NUMBER_OF_NOTCHES_TO_SCROLL = 5; // Once EncoderSpeedVariableGearing reaches 5 (turns/s) there will be 5 Notch per Notch.
        private const double MAX_SPEED_THRESHOLD = 2.5;
        private const double START_ACCELERATION_SPEED_THRESHOLD = 0.75;
        private const double TURNING_SPEED_THRESHOLD = 0.4;
        private const double STANDSTILL_THRESHOLD = 0.1;
        private const double MAX_GEARING = 2.0;
        private const double START_ACCELERATION_SPEED_GEARING = 0.4;
        private const double PEAK_GEARING_SPEED = 0.75;
        private const double START_GEARING_AT_FULL_SPEED = 1.0;
        /// <summary>
        /// 2.5 - 0.75 = 1.75 and 0.4 - 0.1 = 0.3; dividing by these scales the exponents below to 0
        /// to 1.
        /// </summary>
        private const double ACCELERATION_SPEED_RANGE = MAX_SPEED_THRESHOLD - START_ACCELERATION_SPEED_THRESHOLD;
        private const double DECELERATION_SPEED_RANGE = TURNING_SPEED_THRESHOLD - STANDSTILL_THRESHOLD;

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("EncoderSpeedVariableGearing", SourceLevels.Warning);
        private readonly Queue<DeltaTickPair> mEncoderDeltas = new Queue<DeltaTickPair>();
        private readonly object mLock = new object();
        /// <summary>
        /// The speed is divided by this, so a zero window gives an infinite or NaN speed.
        /// </summary>
        private readonly int mMeasurementWindow;
        /// <summary>
        /// Running total of every queued delta, kept in step with each enqueue, dequeue and merge.
        /// </summary>
        private int mDeltaSum = 0;
        /// <summary>
        /// Newest queue entry, into which deltas from the same tick are merged; it is set to null
        /// when that entry is dequeued.
        /// </summary>
        private DeltaTickPair mCurrentDeltaTickPair;
        private double mSpeed;

        public RegistrySettingsDriveConverter(int measurementWindowMilliseconds)
        {
            mMeasurementWindow = measurementWindowMilliseconds;
        }

        public void NewEncoderDelta(int encoderDelta)
        {
            int currentTickCount = Environment.TickCount;
            lock (mLock)
            {
                while (mEncoderDeltas.Count > 0)
                {
                    var deltaTickPair = mEncoderDeltas.Peek();
                    // The unsigned difference keeps working across TickCount wrap-around; a stamp
                    // later than now becomes a huge value and is dropped.
                    if ((uint)(currentTickCount - deltaTickPair.ReceivedTickCount) > NOTCH_RESET_TIMEOUT_MS)
                    {
                        var dequeuedDeltaTickPair = mEncoderDeltas.Dequeue();
                        if (dequeuedDeltaTickPair == mCurrentDeltaTickPair)
                        {
                            mCurrentDeltaTickPair = null;
                        }
                        mDeltaSum -= dequeuedDeltaTickPair.Delta;
                    }
                    else
                    {
                        break;
                    }
                }

                // Deltas in the same tick share one entry.
                if (mCurrentDeltaTickPair?.ReceivedTickCount == currentTickCount)
                {
                    mCurrentDeltaTickPair.Delta += encoderDelta;
                }
                else
                {
                    var deltaTickPair = new DeltaTickPair
                    {
                        Delta = encoderDelta,
                        ReceivedTickCount = currentTickCount,
                    };
                    mEncoderDeltas.Enqueue(deltaTickPair);
                    mCurrentDeltaTickPair = deltaTickPair;
                }
                mDeltaSum += encoderDelta;
                var firstDeltaTickPair = mEncoderDeltas.Peek();
                // Elapsed ticks from the oldest entry to now, computed so wrap-around still gives
                // the right span.
                int tickDelta = unchecked((int)((uint)currentTickCount - (uint)firstDeltaTickPair.ReceivedTickCount));
                double averageRate = 0;
                // A queue whose entries all share the current tick spans zero ticks, so the rate
                // and speed are 0.
                if (tickDelta != 0)
                {
                    // The oldest delta only marks the start of the span. For entries 1 at t=100, 1
                    // at t=110 and 2 at t=120, the sum is 4 minus 1 = 3 over 20 ticks, or 0.15 per
                    // tick.
                    int windowDeltaSum = mDeltaSum - firstDeltaTickPair.Delta;
                    averageRate = windowDeltaSum / (double)tickDelta;
                    TraceSource.TraceEvent(TraceEventType.Verbose, $"delta {encoderDelta} at ticks {currentTickCount} gives delta sum {windowDeltaSum} during window of {tickDelta} ticks");
                }

                // Continuing that example with a 30 ms window: 0.15 * 1000 / 30 = 5.
                mSpeed = (averageRate * 1000) / mMeasurementWindow;
            }
            TraceSource.TraceEvent(TraceEventType.Information, $"Incoming delta {encoderDelta} gives new averaged rate {mSpeed:F3} turns/s");
        }

        public double GetDeltaGearingMultiplier()
        {
            // The sign is dropped, so turning direction does not change the gearing.
            double speed = Math.Abs(mSpeed);

            double speedGearing;
            // The tiers join smoothly. Above 2.5 the gearing is 2. From 0.75 to 2.5 it is
            // 2^((s-0.75)/1.75), rising from 1 to 2. From 0.4 to 0.75 it is 1. From 0.1 to 0.4 it
            // is 0.4^((0.4-s)/0.3), rising from 0.4 to 1. At 0.1 and below it is 0.4.
            if (speed > MAX_SPEED_THRESHOLD)
            {
                speedGearing = MAX_GEARING;
            }
            else if (speed > START_ACCELERATION_SPEED_THRESHOLD)
            {
                speedGearing = Math.Pow(MAX_GEARING, (speed - START_ACCELERATION_SPEED_THRESHOLD) / ACCELERATION_SPEED_RANGE);
            }
            else if (speed > TURNING_SPEED_THRESHOLD)
            {
                speedGearing = START_GEARING_AT_FULL_SPEED;
            }
            else if (speed > STANDSTILL_THRESHOLD)
            {
                speedGearing = Math.Pow(START_ACCELERATION_SPEED_GEARING, (TURNING_SPEED_THRESHOLD - speed) / DECELERATION_SPEED_RANGE);
            }
            else
            {
                speedGearing = START_ACCELERATION_SPEED_GEARING;
            }

            // The result lies between 0.3 and 1.5; for example, a speed of 1.625 gives 2^0.5 ≈
            // 1.414, times 0.75 ≈ 1.06.
            var gearingFactor = speedGearing * PEAK_GEARING_SPEED;
            TraceSource.TraceEvent(TraceEventType.Verbose, $"GetDeltaGearingMultiplier: Current speed {speed} so speed gearing {speedGearing:F3}, returning overall {gearingFactor:F3}");
            return gearingFactor;
        }

        public int GetScrollCountMultiplier()
        {
            double speed = Math.Abs(mSpeed);

            int gearing;
            if (speed > MAX_GEARING_ROTATION_SPEED)
            {
                gearing = MAX_NUMBER_OF_NOTCHES_TO_SCROLL;
            }
            else if (speed > START_GEARING_AT_FULL_SPEED)
            {
                // For a speed of 3 the exponent is (3-1)/4 = 0.5, and 5^0.5 ≈ 2.236 rounds to 2;
                // results run from 1 to 5.
                gearing = Convert.ToInt32(Math.Pow(MAX_NUMBER_OF_NOTCHES_TO_SCROLL, (speed - START_GEARING_AT_FULL_SPEED) / (MAX_GEARING_ROTATION_SPEED - START_GEARING_AT_FULL_SPEED)));
            }
            else
            {
                gearing = 1;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, $"GetScrollCountMultiplier: Current speed {speed} so returning gearing {gearing}");
            return gearing;
        }

        /// <summary>
        /// A reference type, so the queued entry and mCurrentDeltaTickPair are one object: a merge
        /// through the field updates the queue, and the dequeue check compares references.
        /// </summary>
        private class DeltaTickPair
        {
            public int Delta { get; set; }
            public int ReceivedTickCount { get; set; }
        }
    }
}

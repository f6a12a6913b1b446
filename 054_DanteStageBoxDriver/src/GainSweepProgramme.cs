/*
 * Drives a repeating gain sweep across a set of devices from a System.Timers.Timer. Each tick
 * moves the current gain by gainStep, bouncing between LowGain and HighGain by flipping the step's
 * sign, and requests that gain on every matching I/O object of each device. The setters recompute
 * the timer interval and the step size, and SweepDuration can only change while the timer is
 * stopped. Stop halts the timer, and Dispose detaches and releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GainSweepProgramme : IDisposable
    {
        public const uint MillisecondsPerSecond = 1000u;

        private volatile bool disposed;
        private readonly EditorConverter[] devices;
        /// <summary>
        /// Defaults give a 20 ms tick (10000 / 500) and a step of 0.002 dB ((1 - 0) / 500), so one
        /// climb from low to high takes the full sweep duration and a round trip takes twice that.
        /// </summary>
        private double sweepDuration = 10000d;
        private uint stepCount = 500u;
        private float lowGain;
        private float highGain = 1f;
        private readonly Timer timer;
        /// <summary>
        /// Elapsed is raised on thread-pool threads, so ticks can overlap; the lock keeps Step's
        /// read-modify-write of currentGain and gainStep to one tick at a time.
        /// </summary>
        private readonly object stepLock = new object();
        private float currentGain;
        private float gainStep;

        public GainSweepProgramme(IEnumerable<EditorConverter> devices)
        {
            this.devices = devices.ToArray();
            Timer sweepTimer = new Timer(StepInterval);
            sweepTimer.AutoReset = true;
            timer = sweepTimer;
            timer.Elapsed += OnTimerElapsed;
            UpdateGainStep();
        }

        public double SweepDuration
        {
            get
            {
                return sweepDuration;
            }
            set
            {
                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }
                sweepDuration = value;
                timer.Interval = StepInterval;
            }
        }
        public uint StepCount
        {
            get
            {
                return stepCount;
            }
            set
            {
                stepCount = value;
                if (stepCount > 0)
                {
                    timer.Interval = StepInterval;
                }
                UpdateGainStep();
            }
        }
        public float LowGain
        {
            get
            {
                return lowGain;
            }
            set
            {
                lowGain = value;
                // Keeps high at least 1 dB above low: setting low to 5 while high is 1 raises high
                // to 6.
                if (lowGain >= highGain - 1f)
                {
                    highGain = lowGain + 1f;
                }
                UpdateGainStep();
            }
        }
        public float HighGain
        {
            get
            {
                return highGain;
            }
            set
            {
                highGain = value;
                // The mirror rule: setting high to 0.5 while low is 0 gives 0.5 <= 1, so low drops
                // to -0.5.
                if (highGain <= lowGain + 1f)
                {
                    lowGain = highGain - 1f;
                }
                UpdateGainStep();
            }
        }
        public bool IsRunning
        {
            get
            {
                return timer.Enabled;
            }
        }
        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }
            // Each run restarts from the low gain.
            currentGain = LowGain;
            timer.Start();
            return true;
        }
        public bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }
            timer.Stop();
            return true;
        }
        private double StepInterval
        {
            get
            {
                // Both values are cast to float before dividing, for example 10000 / 500 = 20 ms
                // per tick.
                return (float)SweepDuration / (float)StepCount;
            }
        }
        private void UpdateGainStep()
        {
            gainStep = (HighGain - LowGain) / StepCount;
        }
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (stepLock)
            {
                Step();
            }
        }
        private void Step()
        {
            float gain = currentGain + gainStep;
            // Overshoot is clamped to the limit and the direction is reversed: with a step of 0.3
            // from 0.9 toward a high of 1, the tick applies 1 rather than 1.2, and the next tick
            // goes down.
            if (gain >= HighGain)
            {
                gainStep *= -1f;
                gain = HighGain;
            }
            else if (gain <= LowGain)
            {
                gainStep *= -1f;
                gain = LowGain;
            }
            ApplyGain(gain);
            currentGain = gain;
        }
        private void ApplyGain(float gain)
        {
            foreach (BookmarkScope item in devices.SelectMany((EditorConverter dev) => dev.DanteDeviceIO).OfType<BookmarkScope>())
            {
                item.CopyGroupAndClearCommand.RequestSet(gain);
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                timer.Elapsed -= OnTimerElapsed;
                timer.Stop();
                timer.Dispose();
                disposed = true;
            }
        }
    }
}

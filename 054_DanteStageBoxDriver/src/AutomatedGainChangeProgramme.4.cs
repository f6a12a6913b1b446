/*
 * Sweeps the gain of every VectorLoader channel on a fixed set of drivers up and down between a
 * low and a high bound, one step per tick of a repeating timer. The tick interval is the sweep
 * duration divided by the step count, and the step size is the gain range divided by the step
 * count, so one climb from low to high takes one sweep duration. The gain setters keep the bounds
 * at least 1 apart, and Start resets the gain to the low bound. Step runs under a lock because
 * timer ticks arrive on pool threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class AutomatedGainChangeProgramme : IDisposable
    {
        public AutomatedGainChangeProgramme(IEnumerable<PluginProvider> stageBoxDrivers)
        {
            PriroraAssert.Assert(stageBoxDrivers != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(stageBoxDrivers, stageBoxDriver => stageBoxDriver != null));

            drivers = stageBoxDrivers.ToArray();

            // With the defaults of 10000 and 500 the interval is 20 ms and the gain step is (1 -
            // 0) / 500 = 0.002; AutoReset keeps the timer firing until it is stopped.
            timer = new Timer(TimerInterval) {AutoReset = true};
            timer.Elapsed += Timer_Elapsed;
            UpdateGainStep();
        }

        public const uint DefaultTimerPeriod = 1000;
        private static readonly SeverityTraceSource ProgrammeTrace = new SeverityTraceSource("AutomatedGainChangeProgramme");

        private volatile bool disposed;

        private readonly PluginProvider[] drivers;
        private float lowGain;
        private float currentGain;
        private float gainStep;
        private double sweepDuration = 10000;
        private uint stepCount = 500;
        private float highGain = 1;
        private readonly Timer timer;
        private readonly object stepLock = new object();

        public double SweepDuration
        {
            get { return sweepDuration; }
            set
            {
                PriroraAssert.Assert(value >= 2);

                // The running check keeps the interval fixed in the middle of a sweep.
                if (timer.Enabled)
                {
                    throw new InvalidOperationException(
                        "Can not change sweep duration while programme is underway");
                }

                sweepDuration = value;
                timer.Interval = TimerInterval;
            }
        }

        public uint StepCount
        {
            get { return stepCount; }
            set
            {
                PriroraAssert.Assert(value > 1);
                stepCount = value;

                if (stepCount > 0)
                {
                    timer.Interval = TimerInterval;
                }

                UpdateGainStep();
            }
        }

        public float LowGain
        {
            get { return lowGain; }
            set
            {
                lowGain = value;

                // This keeps highGain at least 1 above lowGain, which keeps gainStep positive and
                // non-zero: setting low to 5 while high is 1 moves high to 6.
                if (lowGain >= highGain - 1)
                {
                    highGain = lowGain + 1;
                }

                UpdateGainStep();
            }
        }

        public float HighGain
        {
            get { return highGain; }
            set
            {
                highGain = value;

                // This mirrors the LowGain rule: setting high to -3 while low is 0 moves low to
                // -4.
                if (highGain <= lowGain + 1)
                {
                    lowGain = highGain - 1;
                }

                UpdateGainStep();
            }
        }

        public bool IsRunning
        {
            get { return timer.Enabled; }
        }

        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }

            // Only the current gain is reset and gainStep keeps its sign, so if the last run ended
            // on a downward leg, the first tick lands on LowGain and turns the sweep upward.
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

        private double TimerInterval
        {
            // The division is done in floats, so 10000 over 3 gives about 3333.33 ms rather than a
            // whole number.
            get { return (float) SweepDuration / (float) StepCount; }
        }

        private void UpdateGainStep()
        {
            gainStep = (HighGain - LowGain) / StepCount;
        }

        /// <summary>
        ///     sets gain of each stage box as timer elapses
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                // Ticks can overlap when a step outlasts the interval, so the lock keeps Step's
                // reads and writes of currentGain and gainStep from interleaving.
                lock (stepLock)
                {
                    Step();
                }
            }
            catch (Exception ex)
            {
                ProgrammeTrace
                    .TraceEvent(TraceEventType.Error, 0,
                        "Timer_Elapsed failed with {0}", ex);
                // Errors are always traced but are rethrown only when the process is set to
                // terminate on unhandled exceptions; otherwise the timer keeps ticking.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void Step()
        {
            float gain = currentGain + gainStep;

            // Reaching either bound clamps the gain to it and reverses the step: with low 0, high
            // 1 and step 0.3, ticks give about 0.3, 0.6 and 0.9, then 1.0 with the step turned to
            // -0.3, then 0.7.
            if (gain >= HighGain)
            {
                gainStep *= -1;

                gain = HighGain;
            }
            else if (gain <= LowGain)
            {
                gainStep *= -1;

                gain = LowGain;
            }

            SetGains(gain);

            currentGain = gain;
        }

        private void SetGains(float gain)
        {
            foreach (
                var channel in
                drivers.SelectMany(stageBoxDriver => stageBoxDriver.DanteDeviceIO).OfType<VectorLoader>()
                )
            {
                channel.PrintFileAndClearServer.RequestSet(gain);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing ||
                (disposing &&
                 disposed))
            {
                return;
            }

            // The handler is unhooked first, so ticks raised from here on no longer run
            // Timer_Elapsed; the disposed flag makes any second Dispose return at once.
            timer.Elapsed -= Timer_Elapsed;

            timer.Stop();
            timer.Dispose();

            disposed = true;
        }
    }
}

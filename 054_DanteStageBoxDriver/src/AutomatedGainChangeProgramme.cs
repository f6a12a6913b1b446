/*
 * Runs a repeating timer that moves one shared gain value up and down between LowGain and HighGain
 * and writes it to every matching channel of the given devices. The constructor copies the devices
 * into an array, creates the auto-resetting timer and computes the first step size. Start resets
 * the gain to LowGain and enables the timer. Each elapsed tick calls Step under syncRoot, which
 * adds gainStep, reverses at either bound and calls SetGains. The gain and step setters take the
 * same lock, so they are serialised with running ticks. Stop only disables the timer; Dispose
 * detaches, stops and releases it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using Timer = System.Timers.Timer;


namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class AutomatedGainChangeProgramme : IDisposable
    {
        public const uint MillisecondsPerSecond = 1000;
        /// <summary>
        /// Gets the time in ms for the updates (sweeps) programme to run through.
        /// </summary>
        public double SweepDuration
        {
            get { return sweepDuration; }
            set
            {
                // Changing the duration is refused while running, but StepCount may still change
                // the interval mid-run.
                PriroraAssert.Assert(value >= 2);
                if (timer.Enabled)
                {
                    throw new InvalidOperationException(
                        "Can not change sweep duration while programme is underway");
                }
                sweepDuration = value;
                timer.Interval = StepInterval;
            }
        }

        /// <summary>
        /// Gets the number of steps to increase (decrease) programme by each sweep.
        /// </summary>
        public uint StepCount
        {
            get { return stepCount; }
            set
            {
                // The interval is recomputed as well as the step size, because both depend on the
                // step count.
                PriroraAssert.Assert(value > 1);
                lock (syncRoot)
                {
                    stepCount = value;
                    timer.Interval = StepInterval;
                    UpdateStepSize();
                }
            }
        }

        /// <summary>
        /// Gets the lowest gain reached during each sweeping update.
        /// </summary>
        public float LowGain
        {
            get { return lowGain; }
            set
            {
                lock (syncRoot)
                {
                    lowGain = value;
                    // Keeps at least 1 dB between the bounds by pushing HighGain up. For example,
                    // with high at 1, setting low to 3 makes high 4.
                    if (lowGain >= highGain - 1)
                    {
                        highGain = lowGain + 1;
                    }

                    UpdateStepSize();
                }
            }
        }

        /// <summary>
        /// Gets the highest gain reached during each sweeping update.
        /// </summary>
        public float HighGain
        {
            get { return highGain; }
            set
            {
                lock (syncRoot)
                {
                    highGain = value;
                    // The mirror of LowGain: setting high to 0 while low is 0 moves low to -1.
                    if (highGain <= lowGain + 1)
                    {
                        lowGain = highGain - 1;
                    }

                    UpdateStepSize();
                }
            }
        }

        /// <summary>
        /// Gets if the programme is running.
        /// </summary>
        public bool IsRunning
        {
            get { return timer.Enabled; }
        }

        /// <summary>
        /// Attempts to start the programme of sweeps.
        /// </summary>
        /// <returns>true if not already running.</returns>
        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }

            // Each run restarts from LowGain. A gainStep left negative by an earlier run makes the
            // first Step land at or below LowGain, flip and write LowGain.
            currentGain = LowGain;
            timer.Start();
            return true;
        }

        /// <summary>
        /// Attempts to stop any programme currently running.
        /// </summary>
        /// <returns>true if a programme was stopped.</returns>
        public bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            timer.Stop();
            return true;
        }

        /// <summary>
        /// Gets the delta between sweeps.
        /// </summary>
        private double StepInterval
        {
            // With the defaults of 10000 ms and 500 steps, a tick fires every 20 ms.
            get { return (float) SweepDuration / StepCount; }
        }

        /// <summary>
        /// Keeps the current direction and only changes the magnitude. With bounds 0..1 and 500
        /// steps, the step is 0.002. Because gainStep starts at 0, the first call makes it
        /// positive.
        /// </summary>
        private void UpdateStepSize()
        {
            lock (syncRoot)
            {
                var step = (HighGain - LowGain) / StepCount;
                gainStep = gainStep < 0 ? -step : step;
            }
        }

        /// <summary>
        /// Elapsed fires on a pool thread. An exception is logged and rethrown only when
        /// ProcessUtil says unhandled exceptions end the process, and is otherwise swallowed so
        /// later ticks still run.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                Step();
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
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

        /// <summary>
        /// Overshoot is clamped to the bound reached and the direction flips. With bounds 0..1 and
        /// step 0.002, the gain climbs to 1, then descends to 0, and repeats.
        /// </summary>
        private void Step()
        {
            lock (syncRoot)
            {
                var gain = currentGain + gainStep;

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
        }

        /// <summary>
        /// Only channels of the DriveHelperDirectoryManager type receive the gain; other IO on the
        /// devices is skipped.
        /// </summary>
        private void SetGains(float gain)
        {
            foreach (var channel in devices.SelectMany(device => device.DanteDeviceIO).OfType<DriveHelperDirectoryManager>())
            {
                channel.UpdateMemoryAndReplaceDomain.RequestSet(gain);
            }
        }

        private readonly ConditionServiceDirectoryManager[] devices;
        private volatile bool disposed;
        private readonly object syncRoot = new object();
        private float lowGain = 0;
        private float highGain = 1;
        private readonly Timer timer;
        private float currentGain = 0;
        private float gainStep = 0;
        private double sweepDuration = 10 * 1000;
        private uint stepCount = 500;
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("AutomatedGainChangeProgramme");

        public AutomatedGainChangeProgramme(IEnumerable<ConditionServiceDirectoryManager> devices)
        {
            PriroraAssert.Assert(devices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(devices, device => device != null));

            // The devices are copied once, so later changes to the caller's sequence do not affect
            // the programme.
            this.devices = devices.ToArray();

            // Field initialisers have already run, so StepInterval uses the default duration and
            // count here.
            timer = new Timer(StepInterval) { AutoReset = true };
            timer.Elapsed += Timer_Elapsed;

            UpdateStepSize();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                timer.Elapsed -= Timer_Elapsed;
                timer.Stop();
                timer.Dispose();
                disposed = true;
            }
        }
    }
}

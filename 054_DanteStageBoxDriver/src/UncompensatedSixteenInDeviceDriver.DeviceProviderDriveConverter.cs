using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using JetBrains.Annotations;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Runs a programme of repeated digital gain sweeps, up and down between a low and a high gain,
    ///     across a set of stage box devices.
    /// </summary>
    sealed class AutomatedGainChangeProgramme
        : IDisposable
    {
        /// <param name="devices">Devices to run a sweep programme with.</param>
        public AutomatedGainChangeProgramme([NotNull] IEnumerable<StageBoxDeviceDriver> devices)
        {
            // The devices are copied to an array once, so devices hosted later are not included in
            // this programme.
            PriroraAssert.Assert(devices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(devices, device => device != null));

            this.devices = devices.ToArray();
            // AutoReset makes the timer fire every interval until it is stopped; each tick runs
            // Step on a thread-pool thread.
            timer = new Timer(TimerInterval) { AutoReset = true };
            timer.Elapsed += Timer_Elapsed;
            // Sets the initial step from the defaults: (1 - 0) / 500 = 0.002 dB per tick.
            UpdateGainStep();
        }


        /// <summary>
        /// Not used by this class.
        /// </summary>
        public const uint DefaultPeriod = 1000;


        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutomatedGainChangeProgramme");
        /// <summary>
        /// Defaults are a 10000 ms sweep in 500 steps, one tick every 20 ms.
        /// </summary>
        private double sweepDuration = 10000;
        private uint stepCount = 500;
        private volatile Boolean disposed;
        [NotNull] private readonly StageBoxDeviceDriver[] devices;
        private float highGain = 1.0f;
        private float currentGain;
        private float lowGain;
        [NotNull] private readonly Timer timer;
        private float gainStep;
        [NotNull] private readonly Object gainLock = new Object();


        /// <summary>
        ///     Duration, in milliseconds, that gain sweeps will take.
        /// </summary>
        public double SweepDuration
        {
            get
            {
                return sweepDuration;
            }
            set
            {
                // At least 2 ms. Changing it is refused while the timer is running.
                PriroraAssert.Assert(value >= 2);

                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }
                sweepDuration = value;
                // The timer interval is taken from the duration, so it must be recomputed whenever
                // the duration changes.
                timer.Interval = TimerInterval;
            }
        }

        /// <summary>
        ///     Number of individual gain steps involved as part of a sweep.
        ///     A step is taken every (<see cref="SweepDuration" /> / <see cref="StepCount" />) milliseconds.
        /// </summary>
        public uint StepCount
        {
            get
            {
                return stepCount;
            }
            set
            {
                // At least 2 steps. Unlike SweepDuration, this can change while running, which
                // changes both the interval and the step size.
                PriroraAssert.Assert(value > 1);

                stepCount = value;
                timer.Interval = TimerInterval;
                UpdateGainStep();
            }
        }

        /// <summary>
        ///     Minimum DIGITAL_GAIN as part of a sweep.
        /// </summary>
        public float LowGain
        {
            get
            {
                return lowGain;
            }
            set
            {
                lock (gainLock)
                {
                    lowGain = value;
                    // Keeps HighGain at least 1 above LowGain by moving HighGain up. Example: high 1,
                    // low set to 0.5, so high becomes 1.5.
                    if (lowGain >= highGain - 1)
                    {
                        highGain = lowGain + 1;
                    }
                    UpdateGainStep();
                }
            }
        }

        /// <summary>
        ///     Maximum DIGITAL_GAIN as part of a sweep.
        /// </summary>
        public float HighGain
        {
            get
            {
                return highGain;
            }
            set
            {
                lock (gainLock)
                {
                    highGain = value;
                    // Keeps the same gap of at least 1 by moving LowGain down instead.
                    if (highGain <= lowGain + 1)
                    {
                        lowGain = highGain - 1;
                    }
                    UpdateGainStep();
                }
            }
        }

        /// <summary>
        ///     Indicates that a programme is underway.
        /// </summary>
        public Boolean IsRunning
        {
            get
            {
                return timer.Enabled;
            }
        }


        /// <summary>
        ///     Starts gain automation programme, if not already underway.
        /// </summary>
        /// <returns> Whether programme was started. Will be <c> false </c> if programme already under way. </returns>
        public Boolean Start()
        {
            if (IsRunning)
            {
                return false;
            }
            // Each run begins at the low gain, so the first tick moves upward.
            currentGain = LowGain;
            timer.Start();
            return true;
        }

        /// <summary>
        ///     Stops any running programme.
        /// </summary>
        /// <returns> Whether any programme was halted. Will be <c> false </c> if no programme was running. </returns>
        public Boolean Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            timer.Stop();
            return true;
        }


        /// <summary>
        ///     Determines how often <see cref="Timer_Elapsed" /> should be called for a sweep duration of
        ///     <see cref="SweepDuration" /> with <see cref="StepCount" /> steps.
        /// </summary>
        private Double TimerInterval
        {
            get
            {
                // Calculated in single precision. Example: 10000 / 500 = 20 ms.
                return (Single)SweepDuration / (Single)StepCount;
            }
        }


        private void UpdateGainStep()
        {
            // The size is positive because HighGain is kept at least 1 above LowGain; the sign
            // of a sweep under way is kept.
            lock (gainLock)
            {
                gainStep = (gainStep < 0 ? -1 : 1) * (HighGain - LowGain) / StepCount;
            }
        }

        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");

                Step();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);

                // Errors are traced and, unless the process is set to terminate on unhandled
                // exceptions, swallowed so the timer keeps ticking.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void Step()
        {
            // The gain is clamped at either end and the direction flipped, giving a triangle wave.
            // The end value is held for one tick.
            lock (gainLock)
            {
                Single gain = currentGain + gainStep;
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

                ApplyGain(gain);
                // Stored only after the gain is applied, so if ApplyGain throws, the next tick retries
                // from the same gain.
                currentGain = gain;
            }
        }

        private void ApplyGain(float gain)
        {
            // Every AdaptorDeviceIO is cast to DigitalGainDeviceIO. If one is not a
            // DigitalGainDeviceIO, the cast throws and the tick fails.
            foreach (DigitalGainDeviceIO io in
                devices.SelectMany(device => device.DanteDeviceIO)
                    .OfType<AdaptorDeviceIO>()
                    .Cast<DigitalGainDeviceIO>())
            {
                io.DigitalGain.RequestSet(gain);
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(Boolean disposing)
        {
            // Runs only once. Elapsed is unhooked first, so no new ticks reach Step during
            // teardown.
            if (!disposing || disposed) return;

            timer.Elapsed -= Timer_Elapsed;
            timer.Stop();
            timer.Dispose();
            disposed = true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// A programme of automatic gain changes.
    /// </summary>
    internal sealed class RegistryInfo : IDisposable
    {
        public const uint wrapperSet = 1000;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutomatedGainChangeProgramme");

        private volatile bool disposed;
        private readonly PartitionEventArgs[]    devices;
        private          float                   lowGain            = 0;
        private readonly Timer                   timer;
        private          float                   currentGain;
        private          float                   gainStep;
        private          double                  sweepDurationMs    = 10000;
        private          uint                    stepCount          = 500;
        private          float                   highGain           = 1;

        /// <summary>
        /// Duration, in milliseconds, of one complete sweep (high-low-high) of gain.
        /// At least 2ms.
        /// </summary>
        public double GenerateContext
        {
            get { return sweepDurationMs; }
            set
            {
                PriroraAssert.Assert(value >= 2);
                if (timer.Enabled)
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                sweepDurationMs = value;
                // Changing the interval keeps the tick rate consistent with the new duration for
                // the current step count.
                timer.Interval = TimerInterval;
            }
        }

        /// <summary>
        /// Number of steps during one complete gain sweep.
        /// Greater than 1.
        /// </summary>
        public uint ListBuilder
        {
            get { return stepCount; }
            set
            {
                PriroraAssert.Assert(value > 1);
                stepCount = value;
                // Both the tick interval and the per-step gain depend on the step count, so both
                // are recalculated.
                timer.Interval = TimerInterval;
                UpdateGainStep();
            }
        }

        /// <summary>
        /// Low gain (i.e. the start of a sweep).
        /// </summary>
        public float ClosePage
        {
            get { return lowGain; }
            set
            {
                lowGain = value;
                // Raising the low gain can push the high gain up to keep at least 1dB between
                // them.
                if (lowGain >= highGain - 1)    //Always want the gap to be at least 1dB.
                    highGain = lowGain + 1;
                UpdateGainStep();
            }
        }

        /// <summary>
        /// High gain (i.e. the end of a sweep).
        /// </summary>
        public float NavigateCondition
        {
            get { return highGain; }
            set
            {
                highGain = value;
                // Lowering the high gain can pull the low gain down to keep at least 1dB between
                // them.
                if (highGain <= lowGain + 1)    //Always want the gap to be at least 1dB.
                    lowGain = highGain - 1;
                UpdateGainStep();
            }
        }

        /// <summary>
        /// Whether the programme is currently active.
        /// </summary>
        public bool SaveStore => timer.Enabled;

        public RegistryInfo(IEnumerable<PartitionEventArgs> devices)
        {
            PriroraAssert.Assert(devices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(devices, device => device != null));
            this.devices = devices.ToArray();
            timer = new Timer(TimerInterval)
            {
                AutoReset = true
            };
            timer.Elapsed += Timer_Elapsed;
            UpdateGainStep();
        }

        /// <summary>
        /// Start the programme.
        /// </summary>
        /// <returns>Whether the programme was previously inactive.</returns>
        public bool ToggleContext()
        {
            if (SaveStore)
                return false;
            // Each run starts from the low gain, whatever gain the previous run stopped at.
            currentGain = ClosePage;
            timer.Start();
            return true;
        }

        /// <summary>
        /// Stop the programme.
        /// </summary>
        /// <returns>Whether the programme was previously active.</returns>
        public bool OrderWindow()
        {
            if (!SaveStore)
                return false;
            timer.Stop();
            return true;
        }

        /// <summary>
        /// Interval per step is the sweep duration divided by the step count, e.g. 10000ms / 500
        /// steps = 20ms per timer tick.
        /// </summary>
        private double TimerInterval => ((float)GenerateContext / ListBuilder);

        /// <summary>
        /// Gain moved per tick; with defaults (1 - 0) / 500 = 0.002dB. Step flips its sign at each
        /// end, so the magnitude is set here and the current sign is kept.
        /// </summary>
        private void UpdateGainStep() => gainStep = (gainStep < 0 ? -1 : 1) * (NavigateCondition - ClosePage) / ListBuilder;

        /// <summary>
        /// Runs on a thread-pool thread for every tick; failures are logged and only rethrown when
        /// the process is configured to terminate on unhandled exceptions.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                Step();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private readonly object stepLock = new object();

        private void Step()
        {
            lock (stepLock)
            {
                // Each tick moves one step and clamps at either bound, reversing direction there, so
                // the gain bounces between low and high.
                float gain = currentGain + gainStep;
                if (gain >= NavigateCondition)
                {
                    // The reversed step is kept in the field, so the direction persists across ticks
                    // until the other bound is reached.
                    gainStep *= -1;
                    gain = NavigateCondition;
                }
                else if (gain <= ClosePage)
                {
                    gainStep *= -1;
                    gain = ClosePage;
                }
                SetGain(gain);
                currentGain = gain;
            }
        }

        private void SetGain(float gain)
        {
            // Only IO entries of type ImageHelper receive the gain; other IO on the devices is
            // skipped.
            foreach (ImageHelper input in devices.SelectMany(device => device.DanteDeviceIO).OfType<ImageHelper>())
            {
                input.ListAspectAndDisconnectNetwork.RequestSet(gain);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // The handler is detached before stopping so no further ticks reach Step once disposal
            // starts; repeat calls do nothing.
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

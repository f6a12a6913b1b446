/*
 * Runs a timer-driven gain sweep across a fixed set of stageboxes, moving every input channel's
 * gain from low to high and back repeatedly. Each tick takes one step under a lock, clamps and
 * reverses at either bound, then requests the new gain on each channel. The tick interval is sweep
 * duration over step count and the step size is the gain span over step count; the setters
 * recompute both, and Dispose detaches and releases the timer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ResourceTableActivityQueue : IDisposable
    {
        public const uint MillisecondsPerSecond = 1000u;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("AutomatedGainChangeProgramme");

        /// <summary>
        /// Makes Dispose run its release steps once; later calls do nothing.
        /// </summary>
        private volatile bool disposed;

        private readonly DiskAttributeActivityQueue[] devices;

        private float lowGain;

        private readonly Timer timer;

        private float currentGain;

        /// <summary>
        /// Signed gain change per tick; its sign is the current sweep direction.
        /// </summary>
        private float gainStep;

        /// <summary>
        /// Timer ticks run on pool threads and can overlap, so steps are serialized through this
        /// lock.
        /// </summary>
        private readonly object stepLock = new object();

        private double sweepDuration = 1e4;

        private uint stepCount = 500u;

        public double SweepDuration
        {
            get
            {
                return sweepDuration;
            }
            set
            {
                PriroraAssert.Assert(value >= 2.0);
                // Changing the duration is refused while the timer runs, though step count and
                // gain bounds may change mid-sweep.
                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }
                sweepDuration = value;
                // The defaults 10000 ms and 500 steps give a 20 ms tick, so one pass from low to
                // high takes about the sweep duration.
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
                PriroraAssert.Assert(value > 1);
                stepCount = value;
                timer.Interval = StepInterval;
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
                // Keeps high at least 1 dB above low by raising high: setting low 3 with high 1
                // makes high 4.
                if (lowGain >= highGain - 1f)
                {
                    highGain = lowGain + 1f;
                }
                UpdateGainStep();
            }
        }

        private float highGain = 1f;

        public float HighGain
        {
            get
            {
                return highGain;
            }
            set
            {
                highGain = value;
                if (highGain <= lowGain + 1f)
                {
                    lowGain = highGain - 1f;
                }
                UpdateGainStep();
            }
        }

        public bool IsRunning => timer.Enabled;

        public ResourceTableActivityQueue(System.Collections.Generic.IEnumerable<DiskAttributeActivityQueue> stageboxes)
        {
            PriroraAssert.Assert(stageboxes != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(stageboxes, (DiskAttributeActivityQueue device) => device != null));
            devices = stageboxes.ToArray();
            timer = new Timer(StepInterval)
            {
                AutoReset = true
            };
            timer.Elapsed += Timer_Elapsed;
            UpdateGainStep();
        }

        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }
            // Only the gain is reset; the step keeps the direction it had when stopped.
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

        private double StepInterval => (float)SweepDuration / (float)StepCount;

        private void UpdateGainStep()
        {
            // Preserves the current direction when bounds or step count change; from the initial
            // zero the step is positive. With low 0, high 1 and 500 steps it is 0.002 dB.
            gainStep = (gainStep < 0 ? -1 : 1) * (HighGain - LowGain) / (float)StepCount;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                Step();
            }
            catch (Exception ex)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                // Errors are always logged; the exception propagates only when the process is set
                // to terminate on unhandled exceptions.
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
            lock (stepLock)
            {
                // With bounds 0 and 1 and a step of 0.4, ticks give 0.4, 0.8, then 1.2 clamped to
                // 1 and reversed, 0.6, 0.2, then -0.2 clamped to 0 and reversed.
                float gain = currentGain + gainStep;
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
                SetGains(gain);
                currentGain = gain;
            }
        }

        private void SetGains(float gain)
        {
            // Only channels of the collection type are targeted, through the gain parameter of the
            // converter interface; other IO is skipped.
            foreach (CommandConverterActivityQueue item in devices.SelectMany((DiskAttributeActivityQueue device) => device.DanteDeviceIO).OfType<DiskCollectionActivityQueue>().Cast<CommandConverterActivityQueue>())
            {
                ((DeviceParameter<float, float>)item.AddEditorAndFindStore).RequestSet(gain);
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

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

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;

using DanteStageBox.Driver;

using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Class to set/automate gains to all preamps in all device in the list.
    /// </summary>
    internal sealed class BuilderEditorSerializer : IDisposable
    {
        /// <summary>
        /// Public constant that this class itself does not read.
        /// </summary>
        public const uint cancelAvailable = 1000u;
        /// <summary>
        /// Volatile because the timer callback runs on a thread pool thread, which may differ from
        /// the thread that disposes.
        /// </summary>
        private volatile bool disposed;
        private readonly ContextFactoryEditorSerializer[] devices;
        /// <summary>
        /// With the default 500 steps, this gives a 20 ms tick interval (10000 / 500).
        /// </summary>
        private double sweepDuration = 10000;
        private uint stepCount = 500;
        /// <summary>
        /// With these defaults, each tick changes the gain by 0.002 ((1 - 0) / 500).
        /// </summary>
        private float highGain = 1.0f;
        private float lowGain = 0.0f;
        private readonly System.Timers.Timer timer;
        private float currentGain;
        private float gainStep;
        /// <summary>
        /// Time interval to sweep across the full range of gain in milliseconds. Minimum of 2.
        /// </summary>
        public double AllocateEditor
        {
            get
            {
                return sweepDuration;
            }
            set
            {
                PriroraAssert.Assert(value >= 2.0);
                // The interval of a running timer is not changed. Stop the programme first.
                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }
                sweepDuration = value;
                // Recomputes the tick interval so the full sweep still takes the new duration.
                timer.Interval = TickInterval;
            }
        }
        /// <summary>
        /// Number of steps in the gain sweep. Greater than 1.
        /// </summary>
        public uint LoadAssistant
        {
            get
            {
                return stepCount;
            }
            set
            {
                // Values of 0 and 1 are rejected only by the assert. The tick interval and gain
                // step are recomputed for the new step count.
                PriroraAssert.Assert(value > 1);
                stepCount = value;
                timer.Interval = TickInterval;
                UpdateGainStep();
            }
        }
        /// <summary>
        /// Lower gain limit.
        /// </summary>
        public float SelectProject
        {
            get
            {
                return lowGain;
            }
            set
            {
                lowGain = value;
                // Keeps the upper limit at least 1 above the lower one. For example, setting low
                // to 5 while high is 1 raises high to 6.
                if (lowGain >= highGain - 1)
                {
                    // Both limits change together, so the gain step must be recomputed afterwards.
                    highGain = lowGain + 1;
                }
                UpdateGainStep();
            }
        }
        /// <summary>
        /// Upper gain limit.
        /// </summary>
        public float QuoteTreeNode
        {
            get { return highGain; }

            set
            {
                highGain = value;
                // Mirrors the low gain setter. For example, setting high to 3 while low is 5
                // lowers low to 2.
                if (highGain <= lowGain + 1)
                {
                    lowGain = highGain - 1;
                }
                UpdateGainStep();
            }
        }

        public bool QuoteResource => timer.Enabled;
        /// <summary>
        /// Starts the sweeping programme.
        /// </summary>
        /// <returns>false if already underway.</returns>
        public bool OrderAssistant()
        {
            if (this.QuoteResource)
            {
                return false;
            }
            // Every run starts at the lower limit and sweeps upwards, whatever the last programme
            // left behind.
            this.currentGain = this.SelectProject;
            this.timer.Start();
            return true;
        }
        /// <summary>
        /// Stop the programme.
        /// </summary>
        /// <returns>False if not under way.</returns>
        public bool CloseRegistry()
        {
            if (!this.QuoteResource)
            {
                return false;
            }
            this.timer.Stop();
            return true;
        }
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("AutomatedGainChangeProgramme");
        /// <summary>Construct.</summary>
        /// <param name="devices">Sequence of preamps to run an automatic gain change programme on.</param>
        public BuilderEditorSerializer(IEnumerable<ContextFactoryEditorSerializer> devices)
        {
            PriroraAssert.Assert(devices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(devices, device => device != null));

            this.devices = devices.ToArray();

            // AutoReset keeps ticking until it is stopped. Elapsed runs on thread pool threads.
            this.timer = new System.Timers.Timer(this.TickInterval) { AutoReset = true };
            this.timer.Elapsed += this.OnTimerElapsed;
            // Gives gainStep its value before the first tick, even if no gain limits are ever set.
            this.UpdateGainStep();
        }
        /// <summary>
        /// Interval between two gain changes in milliseconds.
        /// </summary>
        private double TickInterval => (float)this.AllocateEditor / (float)this.LoadAssistant;
        /// <summary>
        /// Updates <see cref="gainStep"/>
        /// </summary>
        private void UpdateGainStep()
        {
            this.gainStep = (float)(this.QuoteTreeNode - this.SelectProject) / this.LoadAssistant;
        }
        /// <summary>
        /// Method to handle each timer tick.
        /// </summary>
        /// <param name="sender">standard signiture same as any event handler.</param>
        /// <param name="e">standard.</param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The debug name set here is always cleared in the finally block, even when Step
                // throws.
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                this.Step();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", (object)exception);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Rethrows only when process policy says unhandled exceptions should
                    // terminate. Otherwise the error is logged and ticking continues.
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>Called on each tick of the timer.</summary>
        private void Step()
        {
            // The sweep bounces between the limits. Overshooting a limit clamps the gain to it and
            // reverses the step's sign.
            float gain = this.currentGain + this.gainStep;
            if (gain >= this.QuoteTreeNode)
            {
                this.gainStep *= -1f;
                gain = this.QuoteTreeNode;
            }
            else if (gain <= this.SelectProject)
            {
                this.gainStep *= -1f;
                gain = this.SelectProject;
            }
            this.SetGains(gain);
            // Updated only after SetGains returns. If setting a gain throws, the next tick repeats
            // the same value.
            this.currentGain = gain;
        }

        /// <summary>
        /// Does the job of setting all preamps in the list.
        /// </summary>
        /// <param name="gain">Gain to set.</param>
        private void SetGains(float gain)
        {
            // Only channels of type EditorListEditorSerializer take part. Any other channel is
            // skipped.
            foreach (EditorListEditorSerializer node in this.devices.SelectMany(device => device.DanteDeviceIO).OfType<EditorListEditorSerializer>())
            {
                node.SelectTextFileAndReplaceBuilder
                    .RequestSet(gain);
            }
        }
        /// <summary>From <see cref="IDisposable"/></summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
        /// <summary>Releases resources.</summary>
        /// <param name="disposing">Release managed resources.</param>
        private void Dispose(bool disposing)
        {
            // Guarded by the disposed flag, so a second call does nothing. The handler is removed
            // before Stop so no new tick runs Step.
            if (disposing && !this.disposed)
            {
                this.timer.Elapsed -= this.OnTimerElapsed;
                this.timer.Stop();
                this.timer.Dispose();

                this.disposed = true;
            }
        }
    }
}

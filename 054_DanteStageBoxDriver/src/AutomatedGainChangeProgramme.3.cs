namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Timers;

    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Runs a repeating gain change programme (sweep) based on the given parameters, sweeping gains on particular stageboxes.
    /// </summary>
    internal sealed class AutomatedGainChangeProgramme : IDisposable
    {
        /// <summary>
        /// Milliseconds per second.
        /// </summary>
        public const uint MillisecondsPerSecond = 1000;

        /// <summary>
        /// The trace
        /// </summary>
        private static readonly SeverityTraceSource log = new SeverityTraceSource("AutomatedGainChangeProgramme");
        
        /// <summary>
        /// True once disposed.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// The devices
        /// </summary>
        private readonly NodeSiteDatabaseEditor[] devices;

        /// <summary>
        /// The low gain
        /// </summary>
        private float lowGain;

        /// <summary>
        /// The sweep duration period in milliseconds
        /// </summary>
        private double sweepDuration = 10000d;

        /// <summary>
        /// The number of steps in a sweep
        /// </summary>
        private uint stepCount = 500;

        /// <summary>
        /// The timer
        /// </summary>
        private readonly Timer timer;
        private readonly object stepLock = new object();
        
        /// <summary>
        /// The gain
        /// </summary>
        private float gain;
        
        /// <summary>
        /// The high gain
        /// </summary>
        private float highGain = 1;

        /// <summary>
        /// The increment
        /// </summary>
        private float increment;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomatedGainChangeProgramme" /> class.
        /// </summary>
        /// <param name="stageboxes">The stageboxes.</param>
        public AutomatedGainChangeProgramme(IEnumerable<NodeSiteDatabaseEditor> stageboxes)
        {
            // Both assertions walk the sequence, so a lazy sequence is enumerated twice here and
            // once more by ToArray.
            PriroraAssert.Assert(stageboxes != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(stageboxes, item => item != null));

            // The device list is copied once, so later changes to the caller's collection never
            // reach the sweep.
            this.devices = stageboxes.ToArray();
            // With the defaults, 10000 ms over 500 steps gives a 20 ms interval; AutoReset keeps
            // the timer firing until it is stopped.
            this.timer = new Timer(this.StepDuration) { AutoReset = true };
            this.timer.Elapsed += this.OnTimerElapsed;
            // Called last, once the gain limits and step count hold their starting values of 0, 1
            // and 500.
            this.UpdateIncrement();
        }

        /// <summary>
        /// Gets the sweep duration period in milliseconds
        /// </summary>
        public double SweepDuration
        {
            get
            {
                return this.sweepDuration;
            }

            set
            {
                // Together with the step count rule, this keeps the step interval above zero,
                // which the timer requires.
                PriroraAssert.Assert(value >= 2);

                // The duration may only change while the timer is stopped; the step count and
                // gains have no such check.
                if (this.timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }

                this.sweepDuration = value;
                // The interval is rebuilt from both fields, for example 4000 ms over 200 steps
                // gives 20 ms.
                this.timer.Interval = this.StepDuration;
            }
        }

        /// <summary>
        /// Gets the step count.
        /// </summary>
        public uint StepCount
        {
            get
            {
                return this.stepCount;
            }

            set
            {
                // Step counts of 0 or 1 are rejected; zero would make both the interval and the
                // increment a division by zero.
                PriroraAssert.Assert(value > 1);
                this.stepCount = value;
                this.timer.Interval = this.StepDuration;
                this.UpdateIncrement();
            }
        }

        /// <summary>
        /// Gets the low gain.
        /// </summary>
        public float LowGain
        {
            get
            {
                return this.lowGain;
            }

            set
            {
                this.lowGain = value;

                // The gains are kept at least 1 apart by moving the high gain: with the high gain
                // at 1, setting the low gain to 3 raises it to 4.
                if (this.lowGain >= this.highGain - 1)
                {
                    this.highGain = this.lowGain + 1;
                }

                this.UpdateIncrement();
            }
        }

        /// <summary>
        /// Gets the high gain.
        /// </summary>
        public float HighGain
        {
            get
            {
                return this.highGain;
            }

            set
            {
                this.highGain = value;

                // The same 1 gap is kept from this side by moving the low gain: setting the high
                // gain to -5 lowers it to -6.
                if (this.highGain <= this.lowGain + 1)
                {
                    this.lowGain = this.highGain - 1;
                }

                this.UpdateIncrement();
            }
        }

        /// <summary>
        /// Gets a value indicating whether programme underway.
        /// </summary>
        public bool IsUnderway
        {
            get
            {
                return this.timer.Enabled;
            }
        }

        /// <summary>
        /// Start the programme.
        /// </summary>
        public bool Start()
        {
            if (this.IsUnderway)
            {
                return false;
            }

            // Each run starts from the low gain, but the increment keeps whatever sign it had when
            // the last run stopped.
            this.gain = this.LowGain;
            this.timer.Start();
            return true;
        }

        /// <summary>
        /// Stops the programme if running.
        /// </summary>
        public bool Stop()
        {
            if (!this.IsUnderway)
            {
                return false;
            }

            this.timer.Stop();
            return true;
        }

        /// <summary>
        /// Dispose of any system resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Gets the duration of each step.
        /// </summary>
        private double StepDuration
        {
            get
            {
                // The duration is narrowed to float before the division, so very large durations
                // lose precision.
                return (float)this.SweepDuration / this.StepCount;
            }
        }

        /// <summary>
        /// Caches the increment value.
        /// </summary>
        private void UpdateIncrement()
        {
            // With the defaults this gives (1 - 0) / 500 = 0.002 per tick. The sign is reset to
            // positive, so calling this during a downward sweep turns it back upward.
            this.increment = (this.HighGain - this.LowGain) / this.StepCount;
        }

        /// <summary>
        /// Handles sweep timer.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The thread is named only for the length of this tick and cleared in the finally
                // block.
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                lock (this.stepLock)
                {
                    this.StepGain();
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                // Errors are logged and then swallowed unless the process is set to end on
                // unhandled exceptions, so one failed tick does not stop later ticks.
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
        /// Updates the gain on all devices in the programme.
        /// </summary>
        private void StepGain()
        {
            var newGain = this.gain + this.increment;

            // When the next step passes a limit, the gain is held at that limit and the direction
            // reverses, so the gain moves back and forth between the two limits.
            if (newGain >= this.HighGain)
            {
                this.increment *= -1;
                newGain = this.HighGain;
            }
            else if (newGain <= this.LowGain)
            {
                this.increment *= -1;
                newGain = this.LowGain;
            }

            // The gain is recorded only after the devices accept it, so an exception here leaves
            // the last value in place and the next tick retries from it.
            this.SetGain(newGain);
            this.gain = newGain;
        }

        /// <summary>
        /// Updates the gain on all devices in the programme.
        /// </summary>
        private void SetGain(float newGain)
        {
            // Only I/O entries of this one type are stepped; any other channels on the devices are
            // skipped.
            foreach (var deviceParameter in this.devices
                                                .SelectMany(device => device.DanteDeviceIO)
                                                .OfType<WindowSiteDatabaseEditor>())
            {
                deviceParameter.BatchBuildFunctionAndExtractControl.RequestSet(newGain);
            }
        }

        /// <summary>
        /// Releases the timer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Both the timer's own thread and the caller's thread can reach this flag, which is
            // why it is volatile; it ensures the timer is disposed only once.
            if (disposing && (this.disposed == false))
            {
                // The handler is removed before the timer stops, so no further ticks reach this
                // object once teardown starts.
                this.timer.Elapsed -= this.OnTimerElapsed;
                this.timer.Stop();
                this.timer.Dispose();
                this.disposed = true;
            }
        }
    }
}

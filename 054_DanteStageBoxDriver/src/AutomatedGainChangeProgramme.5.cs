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
    /// Provides for 'automatically' changing the analogue input gain of multiple stage boxes by varying the gain between specified min and max gains on
    /// a defined time period / step basis
    /// </summary>
    internal sealed class AutomatedGainChangeProgramme : IDisposable
    {
        /// <summary>
        /// The number of milliseconds in a second.
        /// </summary>
        public const uint MillisecondsPerSecond = 1000u;

        /// <summary>
        /// The trace source used to create log messages for the programme.
        /// </summary>
        private static readonly SeverityTraceSource ProgrammeTrace = new SeverityTraceSource("AutomatedGainChangeProgramme");

        /// <summary>
        /// The stage box devices whose gains are changed.
        /// </summary>
        private readonly NodeStream[] devices;

        /// <summary>
        /// The timer which drives each gain step.
        /// </summary>
        private readonly Timer timer;
        private readonly object stepLock = new object();

        /// <summary>
        /// Whether this instance has been disposed.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// The low gain, in dB.
        /// </summary>
        private float lowGain;

        /// <summary>
        /// The gain, in dB, most recently set.
        /// </summary>
        private float currentGain;

        /// <summary>
        /// The gain change, in dB, applied on each step.
        /// </summary>
        private float gainStep;

        /// <summary>
        /// The duration, in ms, of each complete sweep.
        /// </summary>
        private double sweepDurationMs = 10000d;

        /// <summary>
        /// The number of steps during a sweep.
        /// </summary>
        private uint stepsPerSweep = 500u;

        /// <summary>
        /// The high gain, in dB.
        /// </summary>
        private float highGain = 1f;

        /// <summary>
        /// Initialises a new instance of the <see cref="AutomatedGainChangeProgramme" /> class.
        /// </summary>
        /// <param name="devices">
        /// The stage box devices whose gains are to be changed.
        /// </param>
        public AutomatedGainChangeProgramme(IEnumerable<NodeStream> devices)
        {
            PriroraAssert.Assert(devices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(devices, device => device != null));

            // Copied to an array so the set of devices stays fixed for the life of the programme,
            // even if the source sequence changes later.
            this.devices = devices.ToArray();
            // The interval comes from the default 10000 ms over 500 steps, giving 20 ms per step.
            // AutoReset makes the timer fire repeatedly until stopped.
            this.timer = new Timer(this.TimerInterval) { AutoReset = true };
            this.timer.Elapsed += this.OnTimerElapsed;
            // Must run after the timer exists, because the property getters it uses read the
            // current settings. The default range is 0 to 1 dB, so each step is 0.002 dB.
            this.UpdateGainStep();
        }

        /// <summary>
        /// Gets or sets the duration, in ms, of each complete sweep.
        /// </summary>
        public double SweepDurationMs
        {
            get
            {
                return this.sweepDurationMs;
            }

            set
            {
                PriroraAssert.Assert(value >= 2d);
                // Sweep duration is refused while running, yet StepsPerSweep below has no such
                // check.
                if (this.timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }

                this.sweepDurationMs = value;
                // Keeps the step interval in line with the new duration. For example, 5000 ms over
                // 500 steps gives 10 ms.
                this.timer.Interval = this.TimerInterval;
            }
        }

        /// <summary>
        /// Gets or sets the number of steps during a sweep.
        /// </summary>
        public uint StepsPerSweep
        {
            get
            {
                return this.stepsPerSweep;
            }

            set
            {
                // At least 2 steps are required, which also rules out a division by zero in
                // TimerInterval and UpdateGainStep.
                PriroraAssert.Assert(value > 1u);
                this.stepsPerSweep = value;
                // The interval and the gain step both depend on the step count, so both are
                // recalculated.
                this.timer.Interval = this.TimerInterval;
                this.UpdateGainStep();
            }
        }

        /// <summary>
        /// Gets or sets the low gain, in dB, at which each sweep starts.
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
                // Keeps high at least 1 dB above low by raising high when needed. For example,
                // setting low to 5 while high is 3 moves high to 6.
                if (this.lowGain >= this.highGain - 1f)
                {
                    this.highGain = this.lowGain + 1f;
                }

                this.UpdateGainStep();
            }
        }

        /// <summary>
        /// Gets or sets the high gain, in dB, to sweep to and back down from.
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
                // The mirror rule: lowers low so it stays at least 1 dB under high.
                if (this.highGain <= this.lowGain + 1f)
                {
                    this.lowGain = this.highGain - 1f;
                }

                this.UpdateGainStep();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the programme is running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.timer.Enabled;
            }
        }

        /// <summary>
        /// Gets the interval, in ms, between gain steps.
        /// </summary>
        private double TimerInterval
        {
            get
            {
                // Calculated in float precision and then widened back to double.
                return (float)this.SweepDurationMs / (float)this.StepsPerSweep;
            }
        }

        /// <summary>
        /// Starts the programme.
        /// </summary>
        /// <returns>
        /// <c>true</c> if started, <c>false</c> if already running.
        /// </returns>
        public bool Start()
        {
            if (this.IsRunning)
            {
                return false;
            }

            // Each run starts from LowGain. The direction of gainStep is not reset, so a restart
            // continues in whichever direction the last run ended.
            this.currentGain = this.LowGain;
            this.timer.Start();
            return true;
        }

        /// <summary>
        /// Stops the programme.
        /// </summary>
        /// <returns>
        /// <c>true</c> if stopped, <c>false</c> if not running.
        /// </returns>
        public bool Stop()
        {
            if (!this.IsRunning)
            {
                return false;
            }

            this.timer.Stop();
            return true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Recalculates the gain change applied on each step.
        /// </summary>
        private void UpdateGainStep()
        {
            // The size of each step across one direction of the sweep. For example, a 0 to 10 dB
            // range over 500 steps moves 0.02 dB per step.
            this.gainStep = (this.HighGain - this.LowGain) / (float)this.StepsPerSweep;
        }

        /// <summary>
        /// Handles the timer elapsing.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Timer callbacks run on thread-pool threads, so a debug name is given for the
                // length of the callback and cleared in finally.
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                lock (this.stepLock)
                {
                    this.Step();
                }
            }
            catch (Exception ex)
            {
                ProgrammeTrace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                // Errors are logged and swallowed unless the process is set up to let unhandled
                // exceptions end it.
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
        /// Moves the gain on by one step, reversing direction at the low and high gains.
        /// </summary>
        private void Step()
        {
            float gain = this.currentGain + this.gainStep;
            // On reaching either limit the gain is clamped to that limit and the direction is
            // reversed, so the gain bounces between LowGain and HighGain.
            if (gain >= this.HighGain)
            {
                this.gainStep *= -1f;
                gain = this.HighGain;
            }
            else if (gain <= this.LowGain)
            {
                this.gainStep *= -1f;
                gain = this.LowGain;
            }

            this.SetGain(gain);
            // currentGain is only updated after SetGain returns, so a throwing SetGain leaves the
            // next step to retry from the old value.
            this.currentGain = gain;
        }

        /// <summary>
        /// Requests the gain of every analogue input of the devices.
        /// </summary>
        /// <param name="gain">
        /// The gain, in dB.
        /// </param>
        private void SetGain(float gain)
        {
            // Only MemoryStream channels are adjusted; any other IO on the devices is skipped.
            foreach (var channel in this.devices.SelectMany(device => device.DanteDeviceIO).OfType<MemoryStream>())
            {
                channel.NavigateConnectionAndJoinDirectory.RequestSet(gain);
            }
        }

        /// <summary>
        /// Releases the timer.
        /// </summary>
        /// <param name="disposing">
        /// Whether called from <see cref="Dispose()"/>.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                // The handler is detached before stopping, so no further step runs against a
                // disposed timer. The disposed flag makes repeat calls do nothing.
                this.timer.Elapsed -= this.OnTimerElapsed;
                this.timer.Stop();
                this.timer.Dispose();
                this.disposed = true;
            }
        }
    }
}

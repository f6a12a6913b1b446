/*
 * Sweeps the gain of every UncompensatedInputChannelDriver on a fixed set of stageboxes up from
 * LowGain to HighGain and back down, repeatedly, driven by a System.Timers.Timer. The tick
 * interval is SweepDurationMs divided by TxPeriod, and the step per tick is the gain range divided
 * by TxPeriod, so each rising or falling half takes about SweepDurationMs. Settings go through the
 * properties before Start. Start and Stop toggle the timer, each tick runs StepGain under a lock,
 * and Dispose detaches and releases the timer.
 */
#pragma warning disable RCS1118 // Make class static.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Controls the gain of Stageboxes from a low point to a high point and back to the low point
    /// </summary>
    internal sealed class AutomatedGainChangeProgramme : IDisposable
    {
        public const uint MillisecondsPerSecond = 1000;

        private readonly AnalogueStageBoxDriverBase[] stageboxes;

        private double sweepDurationMs = 10 * 1000; // 10s

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(AutomatedGainChangeProgramme));

        /// <param name="stageboxesToAutomatedGainChange">Collection of devices for
        /// automated gain change.</param>
        public AutomatedGainChangeProgramme(
            [NotNull] IEnumerable<AnalogueStageBoxDriverBase> stageboxesToAutomatedGainChange)
        {
            PriroraAssert.Assert(stageboxesToAutomatedGainChange != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(stageboxesToAutomatedGainChange, sb => sb != null));

            stageboxes = stageboxesToAutomatedGainChange.ToArray();

            // The field defaults give a first interval of 10000 / 500 = 20 ms. The timer is
            // created before UpdateGainStep and before any setter can run, because the setters
            // write timer.Interval.
            timer = new Timer(TimerInterval)
            {
                AutoReset = true,
            };
            timer.Elapsed += Timer_Elapsed;

            UpdateGainStep();
        }

        public double SweepDurationMs
        {
            get => sweepDurationMs;
            set
            {
                PriroraAssert.Assert(value >= 2);

                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }

                sweepDurationMs = value;
                timer.Interval = TimerInterval;
            }
        }

        private uint txPeriod = 500;

        public uint TxPeriod
        {
            get => txPeriod;
            set
            {
                PriroraAssert.Assert(value > 1);
                txPeriod = value;
                timer.Interval = TimerInterval;
                // Recomputes both the tick interval and the step, so one rising half still lasts
                // SweepDurationMs. For example, TxPeriod 100 with the defaults gives 100 ms ticks
                // and steps of 0.01.
                UpdateGainStep();
            }
        }

        private float lowGain;

        public float LowGain
        {
            get => lowGain;
            set
            {
                lowGain = value;
                // Keeps a gap of at least 1 between the bounds by raising HighGain. For example,
                // with HighGain 1, setting LowGain 5 makes HighGain 6.
                if (lowGain >= highGain - 1)
                {
                    highGain = lowGain + 1;
                }

                UpdateGainStep();
            }
        }

        private float highGain = 1f;

        public float HighGain
        {
            get => highGain;
            set
            {
                highGain = value;
                // Applies the same rule from the other side. For example, with LowGain 0, setting
                // HighGain 0.5 pulls LowGain down to -0.5.
                if (highGain <= lowGain + 1)
                {
                    lowGain = highGain - 1;
                }

                UpdateGainStep();
            }
        }

        private readonly Timer timer;
        private readonly object stepLock = new object();

        public bool IsRunning => timer.Enabled;

        private float currentGain;

        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }

            // Every start begins from LowGain, but gainStep keeps its sign from any earlier run.
            // If the step was negative, the first tick clamps at LowGain and flips it, and the
            // gain rises from the next tick.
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

        private double TimerInterval => (float)SweepDurationMs / TxPeriod;

        private float gainStep;

        private void UpdateGainStep()
        {
            // This also makes the step positive again, so any setter that calls it turns a falling
            // sweep into a rising one on the next tick. With the defaults, (1 - 0) / 500 = 0.002
            // per tick.
            gainStep = (HighGain - LowGain) / TxPeriod;
        }

        /// <summary>
        /// <see cref="Timer.Elapsed"/> handler
        /// </summary>
        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName(nameof(Timer_Elapsed));
                // Elapsed fires on a thread-pool thread; with AutoReset set, a slow StepGain could
                // overlap the next tick, so ticks take turns.
                lock (stepLock)
                {
                    StepGain();
                }
            }
            catch (Exception ex)
            {
                // The error is traced and, unless the process is set to terminate on unhandled
                // exceptions, swallowed so the timer keeps ticking.
                Trace.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", nameof(Timer_Elapsed), ex);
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

        private void StepGain()
        {
            float newGain = currentGain + gainStep;

            // An overshoot is clamped to the bound and the direction flips. For example, at 0.999
            // with step 0.002 the next value would be 1.001, so the gain is set to exactly 1 and
            // later ticks fall by 0.002.
            if (newGain >= HighGain)
            {
                gainStep *= -1;
                newGain = HighGain;
            }
            else if (newGain <= LowGain)
            {
                gainStep *= -1;
                newGain = LowGain;
            }

            SetGain(newGain);
            // currentGain changes only after SetGain returns, so a tick whose SetGain throws
            // leaves it unchanged, and the next tick steps from there.
            currentGain = newGain;
        }

        private void SetGain(float newGain)
        {
            // Only channels of type UncompensatedInputChannelDriver get the gain; the Cast requires
            // every such channel to implement IGainChannel, or it throws on that tick.
            foreach (var output in stageboxes.SelectMany(sb => sb.DanteDeviceIO)
                .OfType<UncompensatedInputChannelDriver>().Cast<IGainChannel>())
            {
                output.Gain.RequestSet(newGain);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private volatile bool disposed;

        private void Dispose(bool disposing)
        {
            // A repeat call returns here, so a second Dispose does nothing.
            if (!disposing || disposed)
            {
                return;
            }

            {
                // The handler is detached before the timer stops, so later timer events no longer
                // reach StepGain.
                timer.Elapsed -= Timer_Elapsed;
                timer.Stop();
                timer.Dispose();

                disposed = true;
            }
        }
    }
}

using System;
using System.Timers;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Periodically resets an IResettable target at a configurable interval.
    /// </summary>
    internal sealed class AutoResetter : IDisposable
    {
        /// <summary>The underlying timer</summary>
        private readonly Timer timer;

        /// <summary>The target for resetting</summary>
        private IResettable target;

        /// <summary>Auto-reset enabled</summary>
        private bool autoReset;

        /// <summary>Time of the last reset, or of enabling auto-reset</summary>
        private DateTime? lastReset;

        /// <summary>Timeout interval</summary>
        private TimeSpan timeout = DefaultTimeout;

        /// <summary>Constructor</summary>
        /// <param name="target">Target for resetting</param>
        public AutoResetter(IResettable target)
        {
            // Null is accepted here; DoReset then skips the reset but still restamps lastReset.
            this.target = target;
            // The timer is created stopped with the default interval and is only started when
            // AutoReset is set to true.
            timer = new Timer(timeout.TotalMilliseconds) {AutoReset = true};
        }

        /// <summary>The trace object for this class</summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("AutoResetter");

        /// <summary>Default timeout</summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Turns auto-reset on/off
        /// </summary>
        public bool AutoReset
        {
            get
            {
                return autoReset;
            }

            set
            {
                // Returning early keeps the Elapsed handler from being attached twice, which would
                // reset the target twice per interval.
                if (autoReset == value)
                {
                    return;
                }

                autoReset = value;
                if (autoReset)
                {
                    // Subscribe and start together, so the handler is attached exactly while the
                    // timer runs.
                    if (!timer.Enabled)
                    {
                        timer.Elapsed += TimerElapsed;
                        timer.Start();
                        // TimeUntilReset counts down from this moment until the first tick
                        // restamps it.
                        lastReset = DateTime.Now;
                    }
                }
                else
                {
                    // Stopping also clears lastReset, so TimeUntilReset reads null while disabled.
                    if (timer.Enabled)
                    {
                        timer.Elapsed -= TimerElapsed;
                        timer.Stop();
                        lastReset = null;
                    }
                }
            }
        }

        /// <summary>
        /// Interval between resets.
        /// </summary>
        public TimeSpan Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                if (timeout == value)
                {
                    return;
                }

                timeout = value;
                // System.Timers.Timer restarts its countdown when Interval is changed on a running
                // timer, so the countdown is restarted from now.
                timer.Interval = timeout.TotalMilliseconds;
                if (timer.Enabled)
                    lastReset = DateTime.Now;
            }
        }

        /// <summary>
        /// If AutoReset is true, the time remaining before the next reset event; else null.
        /// </summary>
        public TimeSpan? TimeUntilReset
        {
            get
            {
                if (!AutoReset)
                {
                    return null;
                }

                // lastReset is written on timer threads, so it is copied once and the same value
                // is tested and used.
                DateTime? last = lastReset;
                if (!last.HasValue)
                {
                    return null;
                }

                // A tick that is running late gives a negative result; with a 30 s timeout and 35
                // s since the last reset this is -5 s.
                return timeout - (DateTime.Now - last.Value);
            }
        }

        /// <summary>
        /// Common code to reset the target
        /// </summary>
        private void DoReset()
        {
            // target is copied once because Dispose may set it to null on another thread.
            IResettable resettable = target;
            if (resettable != null)
            {
                resettable.Reset();
            }

            // The stamp is written even when there is no target, so the countdown restarts anyway.
            lastReset = DateTime.Now;
        }

        /// <summary>Timeout.</summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                DoReset();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                // Rethrowing on a timer thread lets the exception end the process when that policy
                // is on; otherwise it is only traced.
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

        /// <summary>Clean up</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Get rid of this instance</summary>
        /// <param name="disposing">True to cleanup managed resources</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // turn to false to stop the timer and release referenced resources
                AutoReset = false;
                timer.Dispose();

                // release reference to target entity
                target = null;
            }
        }
    }
}

/*
 * Calls Reset on a held IResettable on a fixed period, 30 seconds unless Interval is changed. A
 * System.Timers.Timer drives the calls, and its Elapsed handler is attached only while Enabled is
 * true. Enabled and Interval keep lastResetTime in step with the timer so TimeUntilNextReset can
 * report the remaining wait, and each tick stamps it again after the reset runs. Dispose turns the
 * timer off, disposes it and drops the target.
 */
using System;
using System.Diagnostics;
using IResettable = PRIRORA.Diagnostics.IResettable;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;
namespace PRIRORA.Diagnostics
{
    internal sealed class AutoResetter : IDisposable
    {
        private IResettable resettable;
        private readonly System.Timers.Timer tmrAutoReset;
        private bool enabled;
        /// <summary>
        /// Null while disabled. Otherwise it holds the moment the current countdown began: set on
        /// enable, on an interval change while running, and after each reset.
        /// </summary>
        private DateTime? lastResetTime;
        private TimeSpan interval = DefaultSamplingInterval;
        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("AutoResetter");
        public static readonly TimeSpan DefaultSamplingInterval = TimeSpan.FromSeconds(30);
        public AutoResetter(IResettable resettable)
        {
            this.resettable = resettable;
            this.tmrAutoReset = new System.Timers.Timer(this.interval.TotalMilliseconds) { AutoReset = true };
        }
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                // Returning early on an unchanged value keeps the Elapsed handler from being
                // attached twice, which would run Reset twice per tick.
                if (this.enabled == value) return;
                this.enabled = value;
                if (this.enabled)
                {
                    if (!this.tmrAutoReset.Enabled)
                    {
                        this.tmrAutoReset.Elapsed += this.Timer_Elapsed;
                        this.tmrAutoReset.Start();
                        this.lastResetTime = DateTime.Now;
                    }
                }
                else if (this.tmrAutoReset.Enabled)
                {
                    this.tmrAutoReset.Elapsed -= this.Timer_Elapsed;
                    this.tmrAutoReset.Stop();
                    this.lastResetTime = null;
                }
            }
        }
        public TimeSpan Interval
        {
            get
            {
                return this.interval;
            }
            set
            {
                if (this.interval == value) return;
                this.interval = value;
                // Setting Interval on a running System.Timers.Timer restarts its countdown, so
                // lastResetTime is moved to now while running.
                this.tmrAutoReset.Interval = this.interval.TotalMilliseconds;
                if (this.tmrAutoReset.Enabled)
                    this.lastResetTime = DateTime.Now;
            }
        }
        public TimeSpan? TimeUntilNextReset
        {
            get
            {
                if (!this.Enabled)
                    return null;
                var lastReset = this.lastResetTime;
                // The remaining time is the interval minus the time since the last reset; with the
                // 30 s default and a reset 12 s ago this gives 18 s.
                return lastReset == null ? (TimeSpan?)null : this.interval - (DateTime.Now - lastReset.Value);
            }
        }
        private void Reset()
        {
            // Reading the field once into a local means a Dispose on another thread that nulls it
            // between the check and the call cannot cause a null dereference here.
            var target = this.resettable;
            if (target != null)
            {
                target.Reset();
            }
            this.lastResetTime = DateTime.Now;
        }
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread; the debug name labels that thread only for the length
            // of this call, and the finally block removes it.
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                this.Reset();
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                // The error is always logged, but it is rethrown only when the process is
                // configured to end on unhandled exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        ~AutoResetter()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path does cleanup; from the finalizer nothing is touched,
            // since the timer and target may already have been finalized.
            if (!disposing) return;
            // Going through the Enabled setter unhooks Elapsed and clears lastResetTime before the
            // timer is disposed.
            this.Enabled = false;
            this.tmrAutoReset.Dispose();
            this.resettable = null;
        }
    }
}

/*
 * Resets a ConfigCollection on a repeating System.Timers.Timer, 30 seconds by default, and reports
 * how long remains until the next reset. Turning CleanForm on subscribes the Elapsed handler and
 * starts the timer; turning it off undoes both. Each timer tick calls AllocateFile on the profiler
 * and records the time. Disposal turns the timer off, disposes it and drops the profiler
 * reference.
 */
using System;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    internal sealed class SelectionDesigner : IDisposable
    {
        public static readonly TimeSpan categorySet = TimeSpan.FromSeconds(30.0);

        private ConfigCollection profiler;
        private readonly Timer timer;
        private bool enabled;
        private DateTime? lastResetTime;
        private TimeSpan interval = categorySet;

        public SelectionDesigner(ConfigCollection profiler)
        {
            this.profiler = profiler;
            timer = new Timer(interval.TotalMilliseconds) {AutoReset = true};
        }

        public bool CleanForm
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                if (enabled)
                {
                    // The Enabled check keeps OnTimerElapsed from being subscribed twice to the
                    // same timer.
                    if (!timer.Enabled)
                    {
                        timer.Elapsed += OnTimerElapsed;
                        timer.Start();
                        lastResetTime = DateTime.Now;
                    }
                }
                else
                {
                    if (timer.Enabled)
                    {
                        timer.Elapsed -= OnTimerElapsed;
                        timer.Stop();
                        lastResetTime = null;
                    }
                }
            }
        }

        public TimeSpan UncheckDomain
        {
            get { return interval; }
            set
            {
                if (interval == value)
                {
                    return;
                }
                interval = value;
                // A new interval goes straight to the timer, which restarts its count, so
                // lastResetTime is moved to now.
                timer.Interval = interval.TotalMilliseconds;
                if (timer.Enabled)
                {
                    lastResetTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// How much time is left until automatic reset occurs (null if disabled).
        /// </summary>
        public TimeSpan? DisconnectPlugin
        {
            get
            {
                if (!CleanForm)
                {
                    return null;
                }
                DateTime? autoResetTime = lastResetTime;
                // Remaining time is the interval minus the time since the last reset; with a 30 s
                // interval and a reset 12 s ago, it gives 18 s.
                return
                    autoResetTime == null
                        ? (TimeSpan?) null
                        : interval - (DateTime.Now - (DateTime) autoResetTime);
            }
        }

        private void Reset()
        {
            // Elapsed is raised on a thread-pool thread, and Dispose may set the field to null at
            // any moment. Copying it to a local first means the null check and the call both use
            // the same reference.
            ConfigCollection target = profiler;
            if (target != null)
            {
                target.AllocateFile();
            }
            lastResetTime = DateTime.Now;
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Reset();
        }

        ~SelectionDesigner()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // On the finalizer path nothing is touched, because the timer may already have been
            // finalized.
            if (!disposing)
            {
                return;
            }
            CleanForm = false;
            timer.Dispose();
            // With profiler null, a tick still in progress skips AllocateFile in Reset.
            profiler = null;
        }
    }
}

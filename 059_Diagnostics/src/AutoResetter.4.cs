/*
 * Calls ConnectTreeNode on a held VectorType at a fixed interval while switched on, 30 seconds
 * unless Interval is changed. Turning Enabled on subscribes Timer_Elapsed to a System.Timers.Timer
 * and starts it, and turning it off unsubscribes and stops it. Each tick goes through Reset, which
 * calls the target and stamps lastReset. TimeToNextReset is worked out from that stamp and the
 * interval. Dispose turns the timer off, drops the target and disposes the timer.
 */
using System;
using System.Diagnostics;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Periodically resets a target while enabled.
    /// </summary>
    internal sealed class AutoResetter : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose; Reset copies it into a local before use.
        /// </summary>
        private VectorType target;
        private readonly Timer timer;
        /// <summary>
        /// Kept apart from timer.Enabled; the setter returns early on an unchanged value, so
        /// repeated assignments never add a second Elapsed handler.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// Null while disabled; set when the timer starts, after each reset and when Interval
        /// changes on a running timer, and used as the base for TimeToNextReset.
        /// </summary>
        private DateTime? lastReset;
        private TimeSpan interval = DefaultInterval;

        public AutoResetter(VectorType target)
        {
            this.target = target;
            timer = new Timer(interval.TotalMilliseconds) { AutoReset = true };
        }

        static readonly SeverityTraceSource ts = new SeverityTraceSource("AutoResetter");
        public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(30);

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                if (enabled)
                {
                    if (!timer.Enabled)
                    {
                        timer.Elapsed += Timer_Elapsed;
                        timer.Start();
                        lastReset = DateTime.Now;
                    }
                }
                else if (timer.Enabled)
                {
                    timer.Elapsed -= Timer_Elapsed;
                    timer.Stop();
                    lastReset = null;
                }
            }
        }

        public TimeSpan Interval
        {
            get { return interval; }
            set
            {
                if (interval == value)
                    return;
                interval = value;
                // Changing Interval on a running System.Timers.Timer restarts its countdown, so
                // lastReset moves to now to keep TimeToNextReset in step.
                timer.Interval = interval.TotalMilliseconds;
                if (timer.Enabled)
                    lastReset = DateTime.Now;
            }
        }

        /// <summary>
        /// Time left until the next reset, or null when not enabled.
        /// </summary>
        public TimeSpan? TimeToNextReset
        {
            get
            {
                if (!Enabled)
                    return null;
                // Read once, so the null check and the subtraction see the same value even if the
                // timer thread rewrites it. Example: a 30 s interval with the last reset 12 s ago
                // gives 18 s; a late tick can make it negative.
                DateTime? last = lastReset;
                if (!last.HasValue)
                    return null;
                return interval - (DateTime.Now - last.Value);
            }
        }

        private void Reset()
        {
            VectorType current = target;
            if (current != null)
                current.ConnectTreeNode();
            lastReset = DateTime.Now;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The exception is traced and swallowed unless ProcessUtil.HideEmulator is set;
                // ChangeToolbox in finally pairs with BuildQueue on every path.
                DirectoryConverter.BuildQueue("Timer_Elapsed");
                Reset();
            }
            catch (Exception ex)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                if (ProcessUtil.HideEmulator)
                    throw;
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Turning Enabled off first unsubscribes and stops the timer before it is
                // disposed.
                Enabled = false;
                target = null;
                timer.Dispose();
            }
        }
    }
}

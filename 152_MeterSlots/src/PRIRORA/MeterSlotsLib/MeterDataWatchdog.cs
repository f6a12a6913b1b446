using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    ///     Common base for meter watchdog timers.
    /// </summary>
    public abstract class MeterDataWatchdog : IDisposable
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource(nameof(MeterDataWatchdog), SourceLevels.Information);

        /// <summary>
        ///     Returns the length of time in milliseconds since meter data was last received, or 0 if no meter data
        ///     has been received yet.
        /// </summary>
        public ulong TimeSinceLastReveiveMs
        {
            get
            {
                long lastReceived = Interlocked.Read(ref lastMeterDataReceivedTicks);
                // A stored value of 0 marks that no reading has arrived yet.
                return lastReceived == 0
                           ? 0
                           : (ulong)((float)((Stopwatch.GetTimestamp() - lastReceived) * 1000) / Stopwatch.Frequency);
            }
        }

        private long                 lastMeterDataReceivedTicks;
        /// <summary>
        ///     Timer that periodically checks whether meter data is still arriving.
        /// </summary>
        private readonly Timer       watchdogTimer;

        /// <summary>
        ///     Time to wait between meter data arriving before zeroing meter values.
        /// </summary>
        private readonly double watchdogTimeoutMs;

        /// <summary>
        /// Name of the source for this watchdog, for logging.
        /// </summary>
        private readonly string watchdogName;

        /// <summary>
        /// Throttles logging of meter watchdog resets.
        /// </summary>
        private readonly IThrottles watchdogResetThrottle;

        protected MeterDataWatchdog(double watchdogTimeoutMs, string diagName)
        {
            this.watchdogTimeoutMs = watchdogTimeoutMs;
            watchdogName = diagName;
            // One throttle is shared by the start, stop and error messages, so they draw on the
            // same logging budget.
            watchdogResetThrottle = new HotThrottler(0.16, 1000u, 0.5);
            // Checks run at a fifth of the timeout, so data is cleared between one and 1.2
            // timeouts after the last reading; a 500 ms timeout gives 100 ms checks and a reset
            // within 500–600 ms.
            watchdogTimer = new Timer(watchdogTimeoutMs/5) {Enabled = false};
            watchdogTimer.Elapsed += WatchDogElapsed;
        }

        /// <summary>
        ///     Reset the meters.
        /// </summary>
        protected abstract void ResetMeterValues();

        /// <summary>
        ///     Signal that meter data has been received.
        /// </summary>
        public void MeterDataReceived()
        {
            Interlocked.Exchange(ref lastMeterDataReceivedTicks, Stopwatch.GetTimestamp());

            // The timer's enabled state doubles as the "data is arriving" flag, so the start
            // message is logged only on the first reading after a stop.
            if (!watchdogTimer.Enabled)
            {
                watchdogTimer.Enabled = true;
                if (!watchdogResetThrottle.ShouldThrottle())
                {
                    log.TraceEvent(TraceEventType.Information, 0, "MeterDataReceived: Meter data now arriving for source {0}", watchdogName);
                }
            }
        }

        /// <summary>
        ///     Watchdog to clear the meter values if there's no data arriving.
        /// </summary>
        private void WatchDogElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer swallows exceptions thrown from Elapsed, so they are logged here
            // instead.
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataReceiver.WatchdogElapsed:" + watchdogName);

                long lastReceivedTicks = Interlocked.Read(ref lastMeterDataReceivedTicks);
                // Multiplying by 1000 before dividing keeps sub-millisecond precision; a
                // 5,000,000-tick gap at 10,000,000 ticks per second gives 500 ms.
                float timeSinceRx = (float)((Stopwatch.GetTimestamp() - lastReceivedTicks)*1000)/Stopwatch.Frequency;
                if (timeSinceRx > watchdogTimeoutMs)
                {
                    // Disabling before the reset lets the next reading re-enable the timer and log
                    // the restart.
                    watchdogTimer.Enabled = false;
                    ResetMeterValues();
                    if (!watchdogResetThrottle.ShouldThrottle())
                    {
                        log.TraceEvent(TraceEventType.Warning, 0, $"WatchDogElapsed: No meter data arriving for source {watchdogName} (last data received {timeSinceRx}ms ago). Cleared meter values.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (!watchdogResetThrottle.ShouldThrottle())
                {
                    log.TraceEvent(TraceEventType.Error, 0, "WatchDogElapsed: Exception when watchdog elapsed for {0}: {1}", watchdogName, ex);
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #region IDisposable stuff

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources) watchdogTimer.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.InputMonitor
{
    /// <summary>
    /// Counts 500 ms ticks since the last reset, so the inactivity time has a resolution of half a
    /// second.
    /// </summary>
    public class InputInactivityCounter
    {
        private int m_inactiveUpdateInterval;
        private const int TimerIntervalMs = 500; // 0.5 second
        private readonly Timer _inactivityTimer;

        public InputInactivityCounter()
        {
            _inactivityTimer = new Timer(ActivityTimerCallback, null, TimerIntervalMs, TimerIntervalMs);
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("InputInactivityCounter");

        /// <summary>
        ///Increment the Inactive count 
        /// </summary> 
        private int IncrementInactiveCount()
        {
            // Interlocked, because the timer callback runs on thread-pool threads.
            return Interlocked.Increment(ref m_inactiveUpdateInterval);
        }

        /// <summary>
        ///Resets the inactivity counter, clearing the current inactive duration.
        /// </summary> 
        public void ResetInactivityCount()
        {
            // A plain write, so a tick running at the same moment may be lost or may land after
            // the reset, which is an error of at most one tick.
            m_inactiveUpdateInterval = 0;
        }

        /// <summary>
        ///Returns the current number of milliseconds since the last reset
        /// </summary> 
        public double CurrentInactivityTimeMs()
        {
            // Example: 2400 ticks times 500 ms equals 1,200,000 ms, or 20 minutes.
            return m_inactiveUpdateInterval * (double)TimerIntervalMs;
        }

        /// <summary>
        ///Callback on timer to update the current inactivity counter
        /// </summary> 
        private void ActivityTimerCallback(object eventData)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("InputMonitor ActivityTimerCallback");
                IncrementInactiveCount();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in ActivityTimerCallback: {0}", ex);
                // The exception is rethrown only when the process is configured to terminate on
                // unhandled exceptions, and otherwise the timer keeps running.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}

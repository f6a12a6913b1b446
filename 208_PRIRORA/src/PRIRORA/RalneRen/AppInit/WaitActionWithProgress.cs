/*
 * Runs a blocking wait supplied by a subclass while a one-shot timer sends a rising progress
 * number through SystemStartSequencerClient every ten seconds.
 * WaitWhilstSendingProgressToSssClient starts the timer, calls BlockingWaitAction, then stops the
 * timer even if the wait throws. Each tick sends the current value, adds one until it reaches
 * MaxProgress, and re-arms the timer for one more interval. _timerLock guards the timer field so
 * that a tick re-arming it and StopTimer disposing it cannot interleave.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.AppInit
{
    /// <summary>
    /// Only display progress while performing the given operation
    /// </summary>
    public abstract class WaitActionWithProgress
    {
        protected static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(WaitActionWithProgress), SourceLevels.Warning);

        private readonly TimeSpan ProgressInterval = TimeSpan.FromSeconds(10);

        private readonly object _timerLock = new object();

        /// <summary> Estimate of amount of progress at end </summary>
        private readonly int MaxProgress;

        /// <summary> Progress so far - starts at the initial progress and incremented by 1 per tick </summary>
        private int Progress;

        private Timer _progressTimer;

        /// <summary>
        /// Timer callback, run on a thread-pool thread. For example, with initialProgress 3 and
        /// maxProgress 5 the ticks send 3, 4, 5, 5 and so on, because the value stops at the
        /// maximum.
        /// </summary>
        private void ProcessDrive(object state)
        {
            string processName = GetType().Name;
            try
            {
                // give this thread a debug name, to make the debugger easier to navigate.
                ThreadManager.AddAndSetDebugName($"SendProgressWhileWaiting.{processName}");

                string msg = $"SendProgressWhileWaiting.{processName} sending progress {Progress}";
                Trace.TraceEvent(TraceEventType.Information, 0, msg);

                SystemStartSequencerClient.SendStartProgressIfStartedBySss(Progress);

                if (Progress < MaxProgress)
                {
                    Progress++;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"SendProgressWhileWaiting.{processName} Exception: {ex}");
            }
            finally
            {
                lock (_timerLock)
                {
                    // Schedules exactly one further tick. If StopTimer has already set the field
                    // to null, nothing is scheduled and the chain of ticks ends.
                    _progressTimer?.Change(ProgressInterval, Timeout.InfiniteTimeSpan);
                }

                ThreadManager.ClearDebugName();
            }
        }

        protected WaitActionWithProgress(int initialProgress, int maxProgress)
        {
            // Requires room to advance: an initial value at or above the maximum fails the
            // assertion.
            PriroraAssert.Assert(initialProgress < maxProgress);
            Progress = initialProgress;
            MaxProgress = maxProgress;
        }

        protected abstract void BlockingWaitAction();

        public void WaitWhilstSendingProgressToSssClient()
        {
            try
            {
                Startimer();
                BlockingWaitAction();
            }
            catch (Exception ex)
            {
                // Exceptions from the wait are logged and not rethrown, so the caller carries on
                // as if the wait had finished.
                Trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(WaitWhilstSendingProgressToSssClient)} threw {ex}");
            }
            finally
            {
                StopTimer();
            }
        }

        protected void Startimer()
        {
            lock (_timerLock)
            {
                // A due time with an infinite period fires once. ProcessDrive re-arms the timer
                // after each tick, so ticks never overlap.
                _progressTimer = new Timer(ProcessDrive, null, ProgressInterval, Timeout.InfiniteTimeSpan);
            }
        }

        protected void StopTimer()
        {
            lock (_timerLock)
            {
                _progressTimer?.Dispose();
                _progressTimer = null;
            }
        }
    }
}

using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Automation;

namespace AudioServer
{
    /// <summary>
    /// Tracks incoming frame counts and turns a backward jump larger than the rollback threshold
    /// into a one-shot rollback report, which TakeLatestIncomingFrameCountInfo hands out and
    /// clears.
    /// </summary>
    internal class AutomationTimecodeMonitor
    {
        private readonly AutomationSystem m_automationSystem;
        private readonly object m_lock = new object();
        private int m_rollbackThreshold;
        private int m_frameCount;
        private int? m_passStartCount;
        private bool m_handleTransportFrameCounts;
        private int? m_rollbackFramecountPt;
        private bool m_rolledBack;
        /// <summary>
        /// Sentinel far below any real frame count, so the first incoming value is never treated as
        /// a backward jump.
        /// </summary>
        private int m_lastIncomingFrameCount = -1073741824;
        private int m_rollbackPassStartCount;
        private int m_rollbackFrameCount;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AutomationTimecodeMonitor", SourceLevels.Warning);

        public AutomationTimecodeMonitor(AutomationSystem automationSystem)
        {
            m_automationSystem = automationSystem;

            // Keeps m_rollbackThreshold in step with the function's value; the immediate call
            // below loads the starting value.
            StoreLayout fc = m_automationSystem.IncreaseMethod;
            if (fc != null)
                fc.activeLogAndreasonCount += OnRollbackThresholdChanged;
            OnRollbackThresholdChanged(this, System.EventArgs.Empty);

            ResetRollback();
        }

        public int FrameCount
        {
            get { return m_frameCount; }
        }

        internal int? PassStartCount
        {
            get { return m_passStartCount; }
        }

        public void ProcessNewIncomingFrameCount(int frameCount)
        {
            if (m_handleTransportFrameCounts)
            {
                lock (m_lock)
                {
                    // Once a rollback is recorded, no further jump detection happens until
                    // TakeLatestIncomingFrameCountInfo consumes it; frame counts just pass
                    // through.
                    if (!m_rolledBack)
                    {
                        if (frameCount < m_lastIncomingFrameCount)
                        {
                            // A backwards jump in timecode?
                            if (m_rollbackFramecountPt == null)
                                m_rollbackFramecountPt = m_lastIncomingFrameCount;

                            // The jump is measured from the first point where going backwards
                            // began, so several small backward steps add up. E.g. roll point 1000,
                            // threshold 50: receiving 960 holds, 940 triggers.
                            if (m_rollbackFramecountPt.Value - frameCount > m_rollbackThreshold)
                            {
                                // Timecode has jumped significantly, record that we have rolled back
                                m_rolledBack = true;

                                // Roll back now if there isn't already a roll-back point recorded, or
                                // roll back to the earlier of the two if there is one.
                                int rollbackframeCount = m_passStartCount ?? m_rollbackFramecountPt.Value;
                                // The reported pass start is the earlier of the existing pass
                                // start and the roll point, when a pass start exists.
                                m_rollbackPassStartCount = rollbackframeCount;
                                m_rollbackFrameCount = m_rollbackFramecountPt.Value;

                                // Note that we don't reset m_frameCount, which would achieve something close to
                                // what users currently get in the real world consoles.  The value of m_frameCount
                                // will be updated below when we apply the rolled-back framecounts, which will mean 
                                // m_passStartCount is adjusted to be relative to the rolled-back framecount.

                                // It doesn't make any sense to consider m_passStartCount or m_rollback values any 
                                // further because we're rolling back now - specifically, we don't want them to effect the
                                // m_passStartCount value we set below.
                                m_passStartCount = null;
                                m_rollbackFramecountPt = null;

                                s_trace.TraceEvent(TraceEventType.Information, 0, "ProcessNewIncomingFrameCount triggered rollback at {0} (roll point {1})", frameCount, m_rollbackFrameCount);
                            }
                            else
                            {
                                s_trace.TraceEvent(TraceEventType.Information, 0, "ProcessNewIncomingFrameCount backwards timecode at {0}; rollback threshold not reached (roll point {1}, threshold {2}).",
                                    frameCount, m_rollbackFramecountPt, m_rollbackThreshold);
                            }
                        }
                        else
                        {
                            // If we've processed a sync pulse after the potential rollback point, then we don't need it anymore
                            if (m_rollbackFramecountPt != null && frameCount >= m_rollbackFramecountPt.Value)
                                m_rollbackFramecountPt = null;
                        }

                        // If this is the first framecount we've received (or last time, we had to roll back) 
                        // m_rollbackFramecountPt will be set to the first framecount we've received, in which 
                        // case we don't want m_passStartCount and use the current framecount, otherwise, 
                        // delay the new PassStartFramecount until we've received enough backward pulses to be 
                        // able to establish whether there has been significant rollback or not.
                        if (m_rollbackFramecountPt != null)
                        {
                            // Will return old values until we find a significantly earlier framecount, at which point the
                            // point we rolled back to will be set as the current framecount and returned.
                            m_frameCount = m_rollbackFramecountPt.Value;

                            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, "ProcessNewIncomingFrameCount applying {0} even though {1} received.", m_frameCount, frameCount);
                        }
                        else
                        {
                            // Default behaviour is to return the current framecount as received
                            m_frameCount = frameCount;
                        }
                    }
                    else
                    {
                        // While waiting for new PassStartCount (due to rollback, typically) use new framecounts
                        m_frameCount = frameCount;
                    }


                    // If we've never been given a PassStartCount then use the first we've been given.
                    // Otherwise only use the new value if it is lower than the current (meaning a rollback is required).
                    if (m_passStartCount == null || m_frameCount < m_passStartCount)
                    {
                        m_passStartCount = m_frameCount;
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Setting m_passStartCount to {0}", m_passStartCount);
                    }
                }
            }
            else
            {
                // If we're not handling the transport framecounts then ALWAYS process the incoming hardware
                // framecounts - just act like a straight pass-through and return the hardware directly.
                m_frameCount = frameCount;
            }

            // Updated in both modes so that detection starts from the latest value when handling
            // is switched on.
            m_lastIncomingFrameCount = frameCount;
        }

        /// <summary>
        /// Switching mode drops any pending rollback; the pass start restarts at the current output
        /// count, or becomes null when not handling.
        /// </summary>
        public void SetHandleTransportFrameCounts(bool handle)
        {
            lock (m_lock)
            {
                m_handleTransportFrameCounts = handle;

                ResetRollback();

                m_passStartCount = handle ? m_frameCount : ((int?)null);
                m_rollbackFramecountPt = null;
            }
        }

        /// <summary>
        /// Consumes the rollback: a true result is returned once, and later calls report no
        /// rollback until another jump is detected.
        /// </summary>
        public IncomingFrameCountInfo TakeLatestIncomingFrameCountInfo()
        {
            IncomingFrameCountInfo info;

            lock (m_lock)
            {
                if (m_rolledBack)
                {
                    info = new IncomingFrameCountInfo(m_frameCount, true, m_rollbackPassStartCount, m_rollbackFrameCount);

                    ResetRollback();
                    m_rollbackFramecountPt = null;
                }
                else
                {
                    // No rollback: the pass and rollback fields carry the same sentinel used for
                    // "unset".
                    info = new IncomingFrameCountInfo(m_frameCount, false, -1073741824, -1073741824);
                }
            }

            // Traced outside the lock; m_lastIncomingFrameCount is read without it and may already
            // be newer.
            if (info.Rollback)
                s_trace.TraceEvent(TraceEventType.Information, 0, "TakeLatestIncomingFrameCountInfo returning Rollback FrameCount {0} (received {1}), Pass: {2}..{3}", info.FrameCount, m_lastIncomingFrameCount, info.PassStartFrameCount, info.RollbackFrameCount);

            return info;
        }

        private void ResetRollback()
        {
            lock (m_lock)
            {
                m_rolledBack = false;
                m_rollbackPassStartCount = -1073741824;
                m_rollbackFrameCount = -1073741824;
            }
        }

        private void OnRollbackThresholdChanged(object sender, System.EventArgs e)
        {
            StoreLayout fc = m_automationSystem.IncreaseMethod;
            int value;
            // With no function the threshold is 0, so any backward step counts as a rollback.
            if (fc == null)
            {
                value = 0;
                PriroraAssert.Assert(false, "Failed to find RollbackThreshold Generic Function");
            }
            else
            {
                value = fc.CurrentIntValue;
            }
            m_rollbackThreshold = value;
        }
    }
}

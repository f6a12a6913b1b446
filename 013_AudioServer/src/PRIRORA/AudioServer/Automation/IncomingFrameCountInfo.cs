/*
 * Carries an immutable snapshot of a frame count and a rollback flag. When the flag is set, it
 * also carries the pass start and rollback frame counts.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Automation
{
    public class IncomingFrameCountInfo
    {
        private readonly int m_frameCount;
        private readonly bool m_rollback;
        private readonly int m_passStartFrameCount;
        private readonly int m_rollbackFrameCount;

        /// <summary>
        /// AutomationTimecodeMonitor passes -1073741824 for both counts when rollback is false, so
        /// read them only when Rollback is true.
        /// </summary>
        public IncomingFrameCountInfo(int frameCount, bool rollback, int passStartFrameCount, int rollbackFrameCount)
        {
            m_frameCount = frameCount;
            m_rollback = rollback;
            m_passStartFrameCount = passStartFrameCount;
            m_rollbackFrameCount = rollbackFrameCount;
        }

        public int FrameCount { get { return m_frameCount; } }

        public bool Rollback { get { return m_rollback; } }

        public int PassStartFrameCount { get { return m_passStartFrameCount; } }
        
        public int RollbackFrameCount { get { return m_rollbackFrameCount; } }
    }
}

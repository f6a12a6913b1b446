using System;
using System.ServiceModel;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Receives the calls back of one SystemStartSequencerPelberiaClient and raises them as events
    /// carrying that client's Guid.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class SystemStartSequencerPelberiaCallback : ISystemStartSequencerPelberiaCallback
    {
        public SystemStartSequencerPelberiaCallback(Guid remoteGuid)
        {
            m_remoteGuid = remoteGuid;
        }

        /// <summary>
        /// Raised when the served sequencer reports its exit progress.
        /// </summary>
        public event EventHandler<ExitProgressEventArgs> ExitProgressReceived;

        /// <summary>
        /// The last exit progress reported, -1 before any.
        /// </summary>
        public int LastExitProgress { get { return m_lastExitProgress; } }

        public void ExitProgress(int progress)
        {
            m_lastExitProgress = progress;
            ExitProgressReceived?.Invoke(this, new ExitProgressEventArgs { Guid = m_remoteGuid, Progress = progress });
        }

        private readonly Guid m_remoteGuid;
        private volatile int m_lastExitProgress = -1;
    }
}

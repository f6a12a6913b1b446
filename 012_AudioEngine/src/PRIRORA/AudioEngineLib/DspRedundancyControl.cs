/*
 * Keeps the requested active or dormant state for one DSP connection, starting dormant, and sends
 * it as a RedundancyState message. A message goes out whenever the state is set and again whenever
 * ResendMessages is called.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    public class DspRedundancyControl
    {        
        #region Private Fields
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DspRedundancyControl", System.Diagnostics.SourceLevels.Information);
        private readonly object m_lock = new object();
        private readonly Connection m_connection;
        private bool m_dspActiveState;
        #endregion Private Fields

        #region Internal Constructors
        internal DspRedundancyControl(Connection connection)
        {
            m_connection = connection;
            m_dspActiveState = false;
        }
        #endregion Internal Constructors

        #region Private Methods
        private void SendState()
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AudioEngine.DspRedundancyControl: Attempting to send RedundancyState message to {0} requesting {1}.", m_connection.DisplayName, m_dspActiveState ? "Active" : "Dormant");
            // The allocation, write and send happen under the lock, so concurrent callers cannot
            // interleave their messages.
            lock (m_lock)
            {
				TxMessage message = TxMessage.Allocate(TxCmd.RedundancyState, 128);
				message.AddBool(m_dspActiveState);
				m_connection.SendMessage(message, false);
            }
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Holds the lock across both the assignment and the send, so the value sent is the one
        /// just stored. SendState takes the same lock again, which a C# lock allows on the same
        /// thread.
        /// </summary>
        public void SetDspActiveState(bool activeState)
        {
            lock (m_lock)
            {
                m_dspActiveState = activeState;
                SendState();
            }
        }
        
        /// <summary>
        /// Resends the stored state unchanged. Before any SetDspActiveState call, that state is
        /// dormant.
        /// </summary>
        public void ResendMessages()
        {
            SendState();
        }           
        #endregion Public Methods
    }
}

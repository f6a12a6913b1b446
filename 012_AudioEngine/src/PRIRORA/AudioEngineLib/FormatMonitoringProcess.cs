using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Base of the format monitors (stereo and multi format): the in state, left invert, mono fold
    /// (on, from leg, to leg) and left/right reverse settings. The derived class passes the message
    /// code of each setting; every setter stores its value and sends it under m_lock.
    /// </summary>
    public abstract class FormatMonitoringProcess : ProcessBlock
    {
        private bool m_inState;
        private bool m_invertLeft;
        private bool m_monoState;
        private uint m_monoFrom;
        private uint m_monoTo;
        private bool m_leftRightReverse;

        private readonly int m_inStateMessageCode;
        private readonly int m_invertLeftMessageCode;
        private readonly int m_monoStateMessageCode;
        private readonly int m_monoFromMessageCode;
        private readonly int m_monoToMessageCode;
        private readonly int m_leftRightReverseMessageCode;

        protected FormatMonitoringProcess(ISendsToConnections connections, int blockNum, int inStateMessageCode,
            int invertLeftMessageCode, int monoStateMessageCode, int monoFromMessageCode, int monoToMessageCode,
            int leftRightReverseMessageCode)
            : base(connections, blockNum)
        {
            m_inStateMessageCode = inStateMessageCode;
            m_invertLeftMessageCode = invertLeftMessageCode;
            m_monoStateMessageCode = monoStateMessageCode;
            m_monoFromMessageCode = monoFromMessageCode;
            m_monoToMessageCode = monoToMessageCode;
            m_leftRightReverseMessageCode = leftRightReverseMessageCode;
        }

        public override void Init()
        {
            m_inState = false;
            m_monoState = false;
            m_invertLeft = false;
            // Both mono legs reset to raw value 2 of StereoMonitoringLegChoice.
            m_monoFrom = 2;
            m_monoTo = 2;
            m_leftRightReverse = false;
        }

        public bool InState
        {
            get { return m_inState; }
            set { lock (m_lock) { m_inState = value; SendBoolMessage(m_inStateMessageCode, m_inState); } }
        }

        public bool InvertLeft
        {
            get { return m_invertLeft; }
            set { lock (m_lock) { m_invertLeft = value; SendBoolMessage(m_invertLeftMessageCode, m_invertLeft); } }
        }

        public bool MonoState
        {
            get { return m_monoState; }
            set { lock (m_lock) { m_monoState = value; SendBoolMessage(m_monoStateMessageCode, m_monoState); } }
        }

        public StereoMonitoringLegChoice MonoFrom
        {
            get { return (StereoMonitoringLegChoice)m_monoFrom; }
            set { lock (m_lock) { m_monoFrom = (uint)value; SendUIntMessage(m_monoFromMessageCode, m_monoFrom); } }
        }

        public StereoMonitoringLegChoice MonoTo
        {
            get { return (StereoMonitoringLegChoice)m_monoTo; }
            set { lock (m_lock) { m_monoTo = (uint)value; SendUIntMessage(m_monoToMessageCode, m_monoTo); } }
        }

        public bool LeftRightReverse
        {
            get { return m_leftRightReverse; }
            set { lock (m_lock) { m_leftRightReverse = value; SendBoolMessage(m_leftRightReverseMessageCode, m_leftRightReverse); } }
        }
    }
}

using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Ambisonics decoder of twelve legs.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AmbisonicsDecoderProcess : UncodedProcessBlock
    {
        private AmbisonicsComponentOrdering m_inputOrder;
        private AmbisonicsNormalisation m_inputNormalisation;
        private AmbisonicsDecoderOutputTarget m_outputTarget;
        private AmbisonicsMultiSpeakerDecoderType m_multiSpeakerDecoderType;
        private AmbisonicsBinauralVirtualSpeakerArray m_binauralVirtualSpeakerArray;
        private AmbisonicsBinauralHrtfData m_binauralHrtfData;
        private AmbisonicsRegularArrayShelfFreq m_binauralShelfFreq;
        private float m_roll;
        private float m_pitch;
        private float m_yaw;

        public AmbisonicsDecoderProcess(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        /// <summary>
        /// The decoder settings are kept here as the block sets them; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public AmbisonicsComponentOrdering InputOrder
        {
            get
            {
                lock (m_lock)
                {
                    return m_inputOrder;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_inputOrder = value;
                }
            }
        }

        public AmbisonicsNormalisation InputNormalisation
        {
            get
            {
                lock (m_lock)
                {
                    return m_inputNormalisation;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_inputNormalisation = value;
                }
            }
        }

        public AmbisonicsDecoderOutputTarget OutputTarget
        {
            get
            {
                lock (m_lock)
                {
                    return m_outputTarget;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_outputTarget = value;
                }
            }
        }

        public AmbisonicsMultiSpeakerDecoderType MultiSpeakerDecoderType
        {
            get
            {
                lock (m_lock)
                {
                    return m_multiSpeakerDecoderType;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_multiSpeakerDecoderType = value;
                }
            }
        }

        public AmbisonicsBinauralVirtualSpeakerArray BinauralVirtualSpeakerArray
        {
            get
            {
                lock (m_lock)
                {
                    return m_binauralVirtualSpeakerArray;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_binauralVirtualSpeakerArray = value;
                }
            }
        }

        public AmbisonicsBinauralHrtfData BinauralHrtfData
        {
            get
            {
                lock (m_lock)
                {
                    return m_binauralHrtfData;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_binauralHrtfData = value;
                }
            }
        }

        public AmbisonicsRegularArrayShelfFreq BinauralShelfFreq
        {
            get
            {
                lock (m_lock)
                {
                    return m_binauralShelfFreq;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_binauralShelfFreq = value;
                }
            }
        }

        public float Roll
        {
            get
            {
                lock (m_lock)
                {
                    return m_roll;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_roll = value;
                }
            }
        }

        public float Pitch
        {
            get
            {
                lock (m_lock)
                {
                    return m_pitch;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_pitch = value;
                }
            }
        }

        public float Yaw
        {
            get
            {
                lock (m_lock)
                {
                    return m_yaw;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_yaw = value;
                }
            }
        }

        public override int NumOutputs => 12;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AMBISONICS_DECODER_START_SLOT + NumOutputs * Num + output;
        }
    }
}

using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Ambisonics decoder (second version) of twelve legs.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AmbisonicsDecoder2Process : UncodedProcessBlock
    {
        private AmbisonicsComponentOrdering m_inputOrder;
        private AmbisonicsNormalisation m_inputNormalisation;
        private uint m_decodeOrder;
        private bool m_nfcEnable;
        private float m_nfcDistanceM;
        private AmbisonicsDecoderMode m_mode;
        private float m_dualBandCrossoverFreqHz;
        private float m_dualBandHfBalance;
        private AmbisonicsDecoderMultiSpeakerFormat m_multiSpeakerFormat;

        public AmbisonicsDecoder2Process(ISendsToConnections connections, int num)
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

        public uint DecodeOrder
        {
            get
            {
                lock (m_lock)
                {
                    return m_decodeOrder;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_decodeOrder = value;
                }
            }
        }

        public bool NfcEnable
        {
            get
            {
                lock (m_lock)
                {
                    return m_nfcEnable;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_nfcEnable = value;
                }
            }
        }

        public float NfcDistanceM
        {
            get
            {
                lock (m_lock)
                {
                    return m_nfcDistanceM;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_nfcDistanceM = value;
                }
            }
        }

        public AmbisonicsDecoderMode Mode
        {
            get
            {
                lock (m_lock)
                {
                    return m_mode;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_mode = value;
                }
            }
        }

        public float DualBandCrossoverFreqHz
        {
            get
            {
                lock (m_lock)
                {
                    return m_dualBandCrossoverFreqHz;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_dualBandCrossoverFreqHz = value;
                }
            }
        }

        public float DualBandHfBalance
        {
            get
            {
                lock (m_lock)
                {
                    return m_dualBandHfBalance;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_dualBandHfBalance = value;
                }
            }
        }

        public AmbisonicsDecoderMultiSpeakerFormat MultiSpeakerFormat
        {
            get
            {
                lock (m_lock)
                {
                    return m_multiSpeakerFormat;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_multiSpeakerFormat = value;
                }
            }
        }

        public override int NumOutputs => 12;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AMBISONICS_DECODER_2_START_SLOT + NumOutputs * Num + output;
        }
    }
}

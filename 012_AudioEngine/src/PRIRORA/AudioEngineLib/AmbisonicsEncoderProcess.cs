using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Ambisonics encoder of twelve legs.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AmbisonicsEncoderProcess : UncodedProcessBlock
    {
        private float m_azimuth;
        private float m_elevation;
        private float m_gain;
        private AmbisonicsNormalisation m_normalisation;
        private AmbisonicsComponentOrdering m_outputOrder;

        public AmbisonicsEncoderProcess(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        /// <summary>
        /// The encoder settings are kept here as the block sets them; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public float Azimuth
        {
            set
            {
                lock (m_lock)
                {
                    m_azimuth = value;
                }
            }
        }

        public float Elevation
        {
            set
            {
                lock (m_lock)
                {
                    m_elevation = value;
                }
            }
        }

        public float Gain
        {
            set
            {
                lock (m_lock)
                {
                    m_gain = value;
                }
            }
        }

        public AmbisonicsNormalisation Normalisation
        {
            get
            {
                lock (m_lock)
                {
                    return m_normalisation;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_normalisation = value;
                }
            }
        }

        public AmbisonicsComponentOrdering OutputOrder
        {
            get
            {
                lock (m_lock)
                {
                    return m_outputOrder;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_outputOrder = value;
                }
            }
        }

        public override int NumOutputs => 12;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AMBISONICS_ENCODER_START_SLOT + NumOutputs * Num + output;
        }
    }
}

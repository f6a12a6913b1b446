namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Sub-harmonic synthesiser.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class SubSynthProcess : UncodedProcessBlock
    {
        private const int NumBands = 4;

        private readonly float[] m_lowFreqHz = new float[NumBands];
        private readonly float[] m_highFreqHz = new float[NumBands];
        private readonly float[] m_bandGain = new float[NumBands];
        private float m_subGain;
        private float m_lfBoostDb;

        public SubSynthProcess(ISendsToConnections connections, int num)
            : base(connections, num, 1)
        {
        }

        /// <summary>
        /// The band settings are kept here as the block sets them; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public void SetLowFreqHz(int band, float hz)
        {
            lock (m_lock)
            {
                m_lowFreqHz[band] = hz;
            }
        }

        public void SetHighFreqHz(int band, float hz)
        {
            lock (m_lock)
            {
                m_highFreqHz[band] = hz;
            }
        }

        public void SetBandGain(int band, float gain)
        {
            lock (m_lock)
            {
                m_bandGain[band] = gain;
            }
        }

        public float SubGain
        {
            set
            {
                lock (m_lock)
                {
                    m_subGain = value;
                }
            }
        }

        public float LfBoostDb
        {
            set
            {
                lock (m_lock)
                {
                    m_lfBoostDb = value;
                }
            }
        }

        public override int NumOutputs => 1;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.SUB_SYNTH_START_SLOT + Num;
        }
    }
}

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Classic flanger on one leg.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class FlangerClassicProcess : UncodedProcessBlock
    {
        private double m_mix;
        private float m_lfoDelta;
        private double m_lfoDepth;
        private double m_feedback;
        private int m_curve;

        public FlangerClassicProcess(ISendsToConnections connections, int num)
            : base(connections, num, 1)
        {
        }

        /// <summary>
        /// The flanger settings are kept here as the block sets them; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
                }
            }
        }

        public float LfoDelta
        {
            set
            {
                lock (m_lock)
                {
                    m_lfoDelta = value;
                }
            }
        }

        public double LfoDepth
        {
            set
            {
                lock (m_lock)
                {
                    m_lfoDepth = value;
                }
            }
        }

        public double Feedback
        {
            set
            {
                lock (m_lock)
                {
                    m_feedback = value;
                }
            }
        }

        public int Curve
        {
            set
            {
                lock (m_lock)
                {
                    m_curve = value;
                }
            }
        }

        public override int NumOutputs => 1;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.FLANGER_CLASSIC_START_SLOT + Num;
        }
    }
}

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Binaural renderer: twelve legs, the largest of its three rack types (4, 8 and 12), which share one store.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class BinauralRendererProcess : UncodedProcessBlock
    {
        private BinauralRendererInputFormat m_inputFormat;
        private float m_lfeGain;

        public BinauralRendererProcess(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        /// <summary>
        /// The renderer settings are kept here as the block sets them; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public BinauralRendererInputFormat InputFormat
        {
            get
            {
                lock (m_lock)
                {
                    return m_inputFormat;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_inputFormat = value;
                }
            }
        }

        public float LfeGain
        {
            get
            {
                lock (m_lock)
                {
                    return m_lfeGain;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_lfeGain = value;
                }
            }
        }

        public override int NumOutputs => 12;
    }
}

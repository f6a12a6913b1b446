namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Matrix mixer: sixteen legs, the larger of its two rack types (8 and 16), which share one store.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class MatrixMixerProcess : UncodedProcessBlock
    {
        public MatrixMixerProcess(ISendsToConnections connections, int num)
            : base(connections, num, 16)
        {
        }

        private MatrixMixerSize m_size;
        private readonly float[,] m_crosspointGain = new float[16, 16];

        public override int NumOutputs => 16;

        /// <summary>
        /// The size (rack type) the block allocated this mixer for; no file shows its DSP message, so it is kept here.
        /// </summary>
        public MatrixMixerSize Size
        {
            get { lock (m_lock) { return m_size; } }
            set { lock (m_lock) { m_size = value; } }
        }

        /// <summary>
        /// Linear gain from one input leg to one output leg; kept, as the mixer's DSP message code is in no file.
        /// </summary>
        public void SetCrosspointGain(int input, int output, float gain)
        {
            lock (m_lock)
            {
                m_crosspointGain[input, output] = gain;
            }
        }

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.MATRIX_MIXER_START_SLOT + NumOutputs * Num + output;
        }
    }
}

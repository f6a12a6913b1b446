namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Signal detector on one leg; its present/absent state comes back through SignalDetectorRxMessageHandler.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class SignalDetectorProcess : UncodedProcessBlock
    {
        private float m_threshold;

        public SignalDetectorProcess(ISendsToConnections connections, int num)
            : base(connections, num, 1)
        {
        }

        /// <summary>
        /// The threshold (linear gain) is kept here as the block sets it; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public void SetThreshold(float threshold)
        {
            lock (m_lock)
            {
                m_threshold = threshold;
            }
        }

        public override int NumOutputs => 1;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.SIGNAL_DETECTOR_START_SLOT + Num;
        }
    }
}

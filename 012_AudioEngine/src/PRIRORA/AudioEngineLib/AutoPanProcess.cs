using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Stereo auto panner.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AutoPanProcess : UncodedProcessBlock
    {
        /// <summary>
        /// Where the LFO restarts when its phase is reset: at an edge, or at the centre moving towards an edge.
        /// </summary>
        public enum LfoPhaseReset
        {
            Left,
            CentreToLeft,
            CentreToRight,
            Right
        }

        private float m_frequency;
        private float m_width;
        private float m_offset;
        private float m_smoothing;
        private AutoPanLfoShape m_shape;
        private int m_stepsNumber;
        private LfoPhaseReset? m_pendingPhaseReset;

        public AutoPanProcess(ISendsToConnections connections, int num)
            : base(connections, num, 2)
        {
        }

        /// <summary>
        /// The LFO settings are kept here as the block sets them; no message is sent (see UncodedProcessBlock).
        /// </summary>
        public void SetFrequency(float frequency)
        {
            lock (m_lock)
            {
                m_frequency = frequency;
            }
        }

        public void SetWidth(float width)
        {
            lock (m_lock)
            {
                m_width = width;
            }
        }

        public void SetOffset(float offset)
        {
            lock (m_lock)
            {
                m_offset = offset;
            }
        }

        public void SetSmoothing(float smoothing)
        {
            lock (m_lock)
            {
                m_smoothing = smoothing;
            }
        }

        public void SetShape(AutoPanLfoShape shape)
        {
            lock (m_lock)
            {
                m_shape = shape;
            }
        }

        public void SetStepsNumber(int stepsNumber)
        {
            lock (m_lock)
            {
                m_stepsNumber = stepsNumber;
            }
        }

        /// <summary>
        /// The reset is kept as the one asked for last (no message is sent: see UncodedProcessBlock).
        /// </summary>
        public void TriggerLfoPhaseSync(LfoPhaseReset phaseReset)
        {
            lock (m_lock)
            {
                m_pendingPhaseReset = phaseReset;
            }
        }

        public override int NumOutputs => 2;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AUTO_PAN_START_SLOT + NumOutputs * Num + output;
        }
    }
}

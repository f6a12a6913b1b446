namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// FFT overlay analyser on a stereo pair, with one output (013's overlay block takes a block's
    /// one in/one out and asserts its process has as many).
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class FftOverlayProcess : UncodedProcessBlock
    {
        private int m_id;
        private int m_speed;
        private float m_offset;

        public FftOverlayProcess(ISendsToConnections connections, int num)
            : base(connections, num, 2)
        {
        }

        /// <summary>
        /// The id of the controller feeding the overlay, with its left and right input routes.
        /// </summary>
        public void SetInputAndId(int id, int inputRouteL, int inputRouteR)
        {
            lock (m_lock)
            {
                m_id = id;
                SetInputRoute(0, inputRouteL);
                SetInputRoute(1, inputRouteR);
            }
        }

        public int Speed
        {
            set
            {
                lock (m_lock)
                {
                    m_speed = value;
                }
            }
        }

        public float Offset
        {
            set
            {
                lock (m_lock)
                {
                    m_offset = value;
                }
            }
        }

        public override int NumOutputs => 1;
    }
}

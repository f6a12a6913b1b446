namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Base of the process blocks whose DSP message codes no file shows, so they send the DSP nothing:
    /// they keep their input routes and hand out their output slots, ResendMessages has no message to
    /// send and Check no value to read back.
    /// </summary>
    public abstract class UncodedProcessBlock : ProcessBlock
    {
        private readonly int[] m_inputRoute;

        protected UncodedProcessBlock(ISendsToConnections connections, int num, int numLegsIn)
            : base(connections, num)
        {
            m_inputRoute = new int[numLegsIn];
            Init();
        }

        public override int NumInputs => m_inputRoute.Length;

        public override void Init()
        {
            for (int i = 0; i < m_inputRoute.Length; i++)
            {
                m_inputRoute[i] = FixedRoutes.SILENCE;
            }
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
        }

        public override bool Check(Connection connection)
        {
            return true;
        }

        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute[input] = route;
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return m_inputRoute[input];
            }
        }
    }
}

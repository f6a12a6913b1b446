namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Classic flanger on one leg.
    /// No file shows this block's DSP message codes, so it sends the DSP nothing: it keeps its
    /// input routes and hands out its output slots, ResendMessages has no message to send and Check no
    /// value to read back.
    /// </summary>
    public sealed class FlangerClassicProcess : ProcessBlock
    {
        private const int NumLegsIn = 1;

        private readonly int[] m_inputRoute = new int[NumLegsIn];

        public FlangerClassicProcess(ISendsToConnections connections, int num)
            : base(connections, num)
        {
            Init();
        }

        public override int NumInputs => NumLegsIn;

        public override int NumOutputs => 1;

        public override void Init()
        {
            for (int i = 0; i < NumLegsIn; i++)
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

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.FLANGER_CLASSIC_START_SLOT + Num;
        }
    }
}

using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Base of the channel compressor and gate: the main input, the sidechain (key) input, the
    /// sidechain filter and the sample rate. The derived class passes the message code of each of
    /// these settings, its output and key output start slots, and the inputs that feed the key.
    /// The key follows the main input unless the external sidechain is used.
    /// </summary>
    public abstract class DynProcessBlock : ProcessBlock, ISampleRateAwareProcess
    {
        protected int m_inputRoute;
        protected int m_sidechainRoute;
        protected bool m_filtIn;
        protected double m_HpfFreqW0;
        protected double m_LpfFreqW0;
        protected double m_sampleRate;

        private bool m_useExternalSidechain;

        private readonly int m_inputRouteMessageCode;
        private readonly int m_sidechainRouteMessageCode;
        private readonly int m_filtInMessageCode;
        private readonly int m_hpfFreqMessageCode;
        private readonly int m_lpfFreqMessageCode;
        private readonly int m_sampleRateMessageCode;
        private readonly int m_outputStartSlot;
        private readonly int m_keyOutputStartSlot;
        private readonly List<int> m_keyInputs;

        protected DynProcessBlock(ISendsToConnections connections, int blockNum, int inputRouteMessageCode,
            int sidechainRouteMessageCode, int filtInMessageCode, int hpfFreqMessageCode, int lpfFreqMessageCode,
            int sampleRateMessageCode, int outputStartSlot, int keyOutputStartSlot, int keyInput)
            : this(connections, blockNum, inputRouteMessageCode, sidechainRouteMessageCode, filtInMessageCode,
                  hpfFreqMessageCode, lpfFreqMessageCode, sampleRateMessageCode, outputStartSlot, keyOutputStartSlot,
                  new List<int> { keyInput })
        {
        }

        protected DynProcessBlock(ISendsToConnections connections, int blockNum, int inputRouteMessageCode,
            int sidechainRouteMessageCode, int filtInMessageCode, int hpfFreqMessageCode, int lpfFreqMessageCode,
            int sampleRateMessageCode, int outputStartSlot, int keyOutputStartSlot, List<int> keyInputs)
            : base(connections, blockNum)
        {
            m_inputRouteMessageCode = inputRouteMessageCode;
            m_sidechainRouteMessageCode = sidechainRouteMessageCode;
            m_filtInMessageCode = filtInMessageCode;
            m_hpfFreqMessageCode = hpfFreqMessageCode;
            m_lpfFreqMessageCode = lpfFreqMessageCode;
            m_sampleRateMessageCode = sampleRateMessageCode;
            m_outputStartSlot = outputStartSlot;
            m_keyOutputStartSlot = keyOutputStartSlot;
            m_keyInputs = keyInputs;
        }

        /// <summary>
        /// The output and the key (sidechain listen) output.
        /// </summary>
        public override int NumOutputs => 2;

        /// <summary>
        /// The main input (0) and the inputs up to the highest key input.
        /// </summary>
        public override int NumInputs
        {
            get
            {
                int max = 0;
                foreach (int input in m_keyInputs)
                {
                    if (input > max) max = input;
                }
                return max + 1;
            }
        }

        /// <summary>
        /// The route the key is fed from: the sidechain route when the external sidechain is used,
        /// otherwise the main input route.
        /// </summary>
        protected int GetSidechainFeedRoute()
        {
            lock (m_lock) return m_useExternalSidechain ? m_sidechainRoute : m_inputRoute;
        }

        public void UseExternalSidechain(bool useExternalSidechain)
        {
            lock (m_lock)
            {
                m_useExternalSidechain = useExternalSidechain;
                SendIntMessage(m_sidechainRouteMessageCode, GetSidechainFeedRoute());
            }
        }

        /// <summary>
        /// Input 0 is the main input; it also resends the key while the key follows it. A key input
        /// stores the sidechain route, sent while the external sidechain is used. Other inputs are
        /// ignored.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                if (input == 0)
                {
                    m_inputRoute = route;
                    SendIntMessage(m_inputRouteMessageCode, m_inputRoute);
                    if (!m_useExternalSidechain)
                    {
                        SendIntMessage(m_sidechainRouteMessageCode, GetSidechainFeedRoute());
                    }
                }
                else if (m_keyInputs.Contains(input))
                {
                    m_sidechainRoute = route;
                    if (m_useExternalSidechain)
                    {
                        SendIntMessage(m_sidechainRouteMessageCode, GetSidechainFeedRoute());
                    }
                }
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                if (input == 0) return m_inputRoute;
                if (m_keyInputs.Contains(input)) return m_sidechainRoute;
                return FixedRoutes.SILENCE;
            }
        }

        /// <summary>
        /// Output 1 is the key output; any other output is the main output.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return (output == 1 ? m_keyOutputStartSlot : m_outputStartSlot) + Num;
        }

        public bool FiltIn
        {
            set
            {
                lock (m_lock)
                {
                    m_filtIn = value;
                    SendBoolMessage(m_filtInMessageCode, m_filtIn);
                }
            }
        }

        public double HpfFreqW0
        {
            set
            {
                lock (m_lock)
                {
                    m_HpfFreqW0 = value;
                    SendFloatMessage(m_hpfFreqMessageCode, (float)m_HpfFreqW0);
                }
            }
        }

        public double LpfFreqW0
        {
            set
            {
                lock (m_lock)
                {
                    m_LpfFreqW0 = value;
                    SendFloatMessage(m_lpfFreqMessageCode, (float)m_LpfFreqW0);
                }
            }
        }

        public double SampleRate
        {
            set
            {
                lock (m_lock)
                {
                    m_sampleRate = value;
                    SendDoubleMessage(m_sampleRateMessageCode, m_sampleRate);
                }
            }
        }
    }
}

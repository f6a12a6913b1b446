namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    ///     A C# Wrapper for a DSP ListenMicComp Process
    /// </summary>
    public sealed class ListenMicCompProcess : ProcessBlock, IInOutProcess, IFormattableProcess
    {
        // set in constructor
        private readonly int m_inRouteCmd;
        /// <summary>
        /// Slot bases; GetOutputSlot adds the block number, so each block gets one main slot and
        /// one sidechain slot.
        /// </summary>
        private readonly int m_outputStartSlot;
        private readonly int m_sidechainOutputStartSlot;

        // set at Init
        private int m_mainInputRoute;
        private int m_sidechainInputRoute;
        private uint m_readGroup;
        private uint m_writeGroup;
        private bool m_inState;
        private bool m_eqIn;
        private float m_amount;
        private float m_makeUp;
        private float m_mix;
        private bool m_useExternalKey;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="connections"> The class that holds the connections through which messages are sent and received. </param>
        /// <param name="lmcNum"> The process block ID/ number </param>
        public ListenMicCompProcess(ISendsToConnections connections, int lmcNum)
            : base(connections, lmcNum)
        {
            m_inRouteCmd = 3110;
            m_outputStartSlot = FixedRoutes.LISTEN_MIC_COMP_START_SLOT;
            m_sidechainOutputStartSlot = FixedRoutes.LISTEN_MIC_COMP_SC_START_SLOT;

            Init();
        }

        /// <summary>
        ///     Init.
        /// </summary>
        public override void Init()
        {
            m_mainInputRoute = FixedRoutes.SILENCE;
            m_sidechainInputRoute = FixedRoutes.SILENCE;
            // Read and write groups default to the block's own number.
            m_readGroup = (uint)Num;
            m_writeGroup = (uint)Num;
            m_inState = false;
            m_eqIn = false;
            m_amount = 0f;
            m_makeUp = 1f;
            m_mix = 1f;
            // With no external key, the compressor is keyed from its main input.
            m_useExternalKey = false;
        }

        /// <summary> We have 2 outputs </summary>
        public override int NumOutputs => 2;

        /// <summary> We have 2 inputs </summary>
        public override int NumInputs => 2;

        /// <summary>
        ///     Resend all the messages.
        /// </summary>
        /// <param name="connectionsForResend"> Connections to resend messages to. </param>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(3100, 128);
                msg.AddInt(Num);
                msg.AddBool(m_used);
                msg.AddUInt(m_readGroup);
                msg.AddUInt(m_writeGroup);
                msg.AddInt(m_mainInputRoute);
                // The key route is sent, not the raw sidechain route, so the DSP gets whichever
                // route UseExternalKey selects.
                msg.AddInt(GetKeyInputRoute());
                msg.AddBool(m_inState);
                msg.AddBool(m_eqIn);
                msg.AddFloat(m_amount);
                msg.AddFloat(m_makeUp);
                msg.AddFloat(m_mix);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        ///     Sets the input routings.
        /// </summary>
        /// <param name="input"> The input number. </param>
        /// <param name="route"> The new route. </param>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // Input 0 also feeds the key whenever the external key is off, so its key route is
                // sent again as well.
                if (input == 0)
                {
                    m_mainInputRoute = route;
                    SendIntIntMessage(m_inRouteCmd, 0, m_mainInputRoute);
                    if (!m_useExternalKey)
                    {
                        SendKeyInputRoute();
                    }
                }
                else if (input == 1)
                {
                    // A sidechain route change is only sent when it is the active key; otherwise
                    // it stays stored until UseExternalKey switches to it.
                    m_sidechainInputRoute = route;
                    if (m_useExternalKey)
                    {
                        SendKeyInputRoute();
                    }
                }
            }
        }

        /// <summary>
        ///     This is the input route on a per channel basis. So this is the input route for the input channel that you're on.
        /// </summary>
        /// <param name="input"> The input channel on the combo of this </param>
        /// <returns> The signal route that is patched into the channel that corresponds to input param. </returns>
        public override int GetInputRoute(int input)
        {
            // Input numbers other than 0 and 1 return silence.
            var result = FixedRoutes.SILENCE;

            lock (m_lock)
            {
                if (input == 0)
                {
                    result = m_mainInputRoute;
                }
                else if (input == 1)
                {
                    result = m_sidechainInputRoute;
                }
            }

            return result;
        }

        /// <summary>
        ///     Gets the DSP Slot ID of the input/output that the signal will be or has been routed to/from.
        /// </summary>
        /// <param name="output"> The output/input channel number. </param>
        /// <returns> The Dsp Slot ID of the input/output. </returns>
        public override int GetOutputSlot(int output)
        {
            // Any output other than 0 maps to the sidechain slot.
            return (output == 0 ? m_outputStartSlot : m_sidechainOutputStartSlot) + Num;
        }

        private int GetKeyInputRoute()
        {
            return m_useExternalKey ? m_sidechainInputRoute : m_mainInputRoute;
        }

        private void SendKeyInputRoute()
        {
            // The lock is re-entrant for the same thread, so callers that already hold m_lock can
            // call this.
            lock (m_lock)
            {
                SendIntIntMessage(m_inRouteCmd, 1, GetKeyInputRoute());
            }
        }

        /// <summary> Set the InState parameter. </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(3108, m_inState);
                }
            }
        }

        /// <summary> Set the NAB read group parameter. </summary>
        public uint ReadGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_readGroup = value;
                    SendUIntMessage(3104, m_readGroup);
                }
            }
        }

        /// <summary> Set the NAB write group parameter. </summary>
        public uint WriteGroup
        {
            set
            {
                lock (m_lock)
                {
                    m_writeGroup = value;
                    SendUIntMessage(3106, m_writeGroup);
                }
            }
        }

        /// <summary> Set the EQ In parameter. </summary>
        public bool EqIn
        {
            set
            {
                lock (m_lock)
                {
                    m_eqIn = value;
                    SendBoolMessage(3118, m_eqIn);
                }
            }
        }

        /// <summary> Set the 'amount' control parameter. </summary>
        public float Amount
        {
            set
            {
                lock (m_lock)
                {
                    m_amount = value;
                    SendFloatMessage(3114, m_amount);
                }
            }
        }

        /// <summary> Set the 'make up' control parameter. </summary>
        public float MakeUp
        {
            set
            {
                lock (m_lock)
                {
                    m_makeUp = value;
                    SendFloatMessage(3116, m_makeUp);
                }
            }
        }

        /// <summary> Set the 'mix' control parameter. </summary>
        public float Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
                    SendFloatMessage(3112, m_mix);
                }
            }
        }

        /// <summary>
        /// Switching the key source sends the newly selected route as input 1.
        /// </summary>
        public bool UseExternalKey { set { lock (m_lock) { m_useExternalKey = value; SendKeyInputRoute(); } } }

        public override bool Check(Connection connection)
        {
            return CheckBool(connection, 3103, "LMC used", m_used) &&
                CheckUInt(connection, 3105, "LMC read group", m_readGroup) &&
                CheckUInt(connection, 3107, "LMC write group", m_writeGroup) &&
                CheckSIntIntInt(connection, 3111, "LMC main input route", 0, 0, m_mainInputRoute) &&
                CheckSIntIntInt(connection, 3111, "LMC sidechain input route", 1, 1, GetKeyInputRoute()) &&
                CheckBool(connection, 3109, "LMC inState", m_inState) &&
                CheckBool(connection, 3119, "LMC EQ In", m_eqIn) &&
                CheckFloat(connection, 3115, "LMC amount", m_amount) &&
                CheckFloat(connection, 3117, "LMC make up", m_makeUp) &&
                CheckFloat(connection, 3113, "LMC mix", m_mix);
        }
    }
}

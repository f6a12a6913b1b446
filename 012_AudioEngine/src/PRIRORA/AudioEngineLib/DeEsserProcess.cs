/*
 * Mirrors one de-esser's settings, with a meter ID built from the de-esser number, and sends each
 * change with its own code. It has a main input and a side-chain input. The side-chain route that
 * is sent depends on m_useExternalKey: without the key it is the main route, and with it it is the
 * stored side-chain route. SetInputRoute and UseExternalKey send that effective route again
 * whenever it can change. ResendMessages packs the full state under 1500, and Check queries each
 * setting with the next odd code.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public sealed class DeEsserProcess : MeteredProcessBlock, IInOutProcess, ISampleRateAwareProcess
    {
        /// <summary>
        /// Init uses this as the sample rate until ISampleRateAwareProcess.SampleRate is set.
        /// </summary>
        public const double INIT_SAMPLE_RATE = 99999.0;

        private bool m_inState;
        private int m_inputRoute;
        private int m_sideChainRoute;
        private double m_sampleRate;
        private double m_filtFreqW0;
        private float m_threshold;
        private float m_ratio;
        private bool m_splitState;
        private bool m_bandpass;
        /// <summary>
        /// Never sent itself; only its effect, the route picked by GetSideChainRoute, goes out in
        /// messages and resends.
        /// </summary>
        private bool m_useExternalKey;

        public DeEsserProcess(ISendsToConnections connections, int deesserNum)
            : base(connections, deesserNum, new MeterID(MeterType.DeEsser, deesserNum))
        {
            Init();
        }

        public override void Init()
        {
            m_inState = true;
            m_inputRoute = FixedRoutes.SILENCE;
            m_sideChainRoute = FixedRoutes.SILENCE;
            m_sampleRate = INIT_SAMPLE_RATE;
            m_filtFreqW0 = 1.0;
            m_threshold = 0;
            m_ratio = 0;
            m_splitState = false;
            m_bandpass = false;
            m_useExternalKey = false;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage resendMsg = TxMessage.Allocate(1500, 128);
                resendMsg.AddInt(Num);
                resendMsg.AddInt(m_inputRoute);
                // Sends the effective side-chain route, not the stored one; the external-key flag
                // is not part of this message.
                resendMsg.AddInt(GetSideChainRoute());
                resendMsg.AddBool(m_used);
                resendMsg.AddBool(m_inState);
                resendMsg.AddDouble(m_sampleRate);
                // Stored as a double but sent as a float here, in FiltFreqW0 and in Check, so all
                // three agree at float precision.
                resendMsg.AddFloat((float) m_filtFreqW0);
                resendMsg.AddFloat(m_threshold);
                resendMsg.AddFloat(m_ratio);
                resendMsg.AddBool(m_splitState);
                resendMsg.AddBool(m_bandpass);
                connectionsForResend.SendMessage(resendMsg, false);
            }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // With the key off the side-chain follows the main route, so it is sent too;
                // routing input 0 to 5 sends (0, 5) and then (1, 5).
                if (input == 0)
                {
                    m_inputRoute = route;
                    SendIntIntMessage(1506, 0, m_inputRoute);
                    if (!m_useExternalKey)
                        SendSideChainRoute();
                }
                else if (input == 1)
                {
                    // Stored even while the key is off, so it takes effect once UseExternalKey is
                    // set to true. Input numbers other than 0 and 1 are ignored.
                    m_sideChainRoute = route;
                    if (m_useExternalKey)
                        SendSideChainRoute();
                }
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                // Returns the stored side-chain route even when the key is off, and that can
                // differ from the route actually sent.
                if (input == 0)
                    return m_inputRoute;
                else if (input == 1)
                    return m_sideChainRoute;
                return FixedRoutes.SILENCE;
            }
        }

        public override int GetOutputSlot(int output)
        {
            // Output 0 maps to the de-esser slot range and any other index to the side-chain
            // range, each offset by Num; Num 3, output 1 gives DEESSER_SC_START_SLOT + 3.
            return (output == 0 ? FixedRoutes.DEESSER_START_SLOT : FixedRoutes.DEESSER_SC_START_SLOT) + Num;
        }

        private void SendSideChainRoute()
        {
            // Callers already hold m_lock; C# locks are re-entrant on the same thread, so this
            // nested lock does not block.
            lock (m_lock)
            {
                SendIntIntMessage(1506, 1, GetSideChainRoute());
            }
        }

        private int GetSideChainRoute()
        {
            if (!m_useExternalKey)
            {
                return m_inputRoute;
            }
            else
            {
                return m_sideChainRoute;
            }
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(1504, m_inState);
                }
            }
        }

        /// <summary>
        /// An explicit interface implementation, so the rate can be set only through an
        /// ISampleRateAwareProcess reference.
        /// </summary>
        double ISampleRateAwareProcess.SampleRate
        {
            set
            {
                lock (m_lock)
                {
                    m_sampleRate = value;
                    SendDoubleMessage(1518, m_sampleRate);
                }
            }
        }

        public double FiltFreqW0
        {
            set
            {
                lock (m_lock)
                {
                    m_filtFreqW0 = value;
                    SendFloatMessage(1508, (float) m_filtFreqW0);
                }
            }
        }

        public double Threshold
        {
            set
            {
                lock (m_lock)
                {
                    m_threshold = (float) value;
                    SendFloatMessage(1510, (float) m_threshold);
                }
            }
        }

        public double Ratio
        {
            set
            {
                lock (m_lock)
                {
                    m_ratio = (float) value;
                    SendFloatMessage(1512, (float) m_ratio);
                }
            }
        }

        public bool SplitState
        {
            set
            {
                lock (m_lock)
                {
                    m_splitState = value;
                    SendBoolMessage(1514, m_splitState);
                }
            }
        }

        public bool BandpassState
        {
            set
            {
                lock (m_lock)
                {
                    m_bandpass = value;
                    SendBoolMessage(1516, m_bandpass);
                }
            }
        }

        public bool UseExternalKey
        {
            set
            {
                lock (m_lock)
                {
                    // Switching the key changes what GetSideChainRoute returns, so the effective
                    // route is sent at once, even when it has not changed.
                    m_useExternalKey = value;
                    SendSideChainRoute();
                }
            }
        }

        public override bool Check(Connection connection)
        {
            // The side-chain check compares against the effective route; && stops at the first
            // false result.
            return CheckSIntIntInt(connection, 1507, "De-Esser input route", 0, 0,
                                   m_inputRoute) &&
                   CheckSIntIntInt(connection, 1507, "De-Esser side-chain route", 1, 1,
                                   GetSideChainRoute()) &&
                   CheckBool(connection, 1503, "De-Esser used", m_used) &&
                   CheckBool(connection, 1505, "De-Esser inState", m_inState) &&
                   CheckDouble(connection, 1519, "De-Esser sample rate", m_sampleRate) &&
                   CheckFloat(connection, 1509, "De-Esser filt normalised angular freq", (float) m_filtFreqW0) &&
                   CheckFloat(connection, 1511, "De-Esser threshold", (float) m_threshold) &&
                   CheckFloat(connection, 1513, "De-Esser ratio", (float) m_ratio) &&
                   CheckBool(connection, 1515, "De-Esser split state", m_splitState) &&
                   CheckBool(connection, 1517, "De-Esser bandpass state", m_bandpass);
        }
    }
}

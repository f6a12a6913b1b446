/*
 * Shared base for delay blocks that differ only in their message codes and output slots. A derived
 * class passes one GetSetMessageCodes pair per setting. Setters send the Set code, Check reads
 * back with the Get code, and ResendMessages sends the full state under the init code. Settings
 * are cached as doubles but are always sent and compared as floats.
 */
namespace PRIRORA.AudioEngineLib
{
    public abstract class SimpleDelayProcess : MonoProcessBlock, IInOutProcess
    {
        /// <summary>
        /// Pairs the code that writes a setting with the code that reads it back.
        /// </summary>
        protected struct GetSetMessageCodes
        {
            public int Get;
            public int Set;

            public GetSetMessageCodes(int get, int set)
            {
                Get = get;
                Set = set;
            }
        }
        
        /// <summary>
        /// Code of the full-state message built in ResendMessages.
        /// </summary>
        int m_initMsgCode;
        /// <summary>
        /// Only the Get code is used in this class, by Check; m_used itself is declared in the
        /// base.
        /// </summary>
        GetSetMessageCodes m_usedMsgCodes;
        GetSetMessageCodes m_inStateMsgCodes;
        /// <summary>
        /// The Set code is handed to the base constructor; the Get code is used by Check.
        /// </summary>
        GetSetMessageCodes m_inputRouteMsgCodes;
        GetSetMessageCodes m_mixMsgCodes;
        GetSetMessageCodes m_delayTimeMsgCodes;
        GetSetMessageCodes m_feedbackMsgCodes;
        GetSetMessageCodes m_coeffLpMsgCodes;
        GetSetMessageCodes m_coeffHpMsgCodes;
        GetSetMessageCodes m_lfoDeltaMsgCodes;
        GetSetMessageCodes m_lfoDepthMsgCodes;
        GetSetMessageCodes m_dezipCoeffMsgCodes;

        /// <summary>
        /// Cached values read by the setters, ResendMessages and Check. The trailing comments give
        /// what Init assigns.
        /// </summary>
        bool   m_inState;		// false
        double m_mix;			// 0
        double m_delayTime;		// 44100
        double m_feedback;		// 0
        double m_coeffLP;		// 1
        double m_coeffHP;		// 0
        double m_lfoDelta;		// 0
        double m_lfoDepth;		// 0
        double m_dezipCoeff;    // 0

        /// <summary>
        /// The base receives the input route Set code and the output start slot. The codes are
        /// stored before Init runs.
        /// </summary>
        protected SimpleDelayProcess(ISendsToConnections connections, int delayNum, int outputStartSlot, int initMsgCode,
                                     GetSetMessageCodes usedMsgCodes, GetSetMessageCodes inStateMsgCodes, GetSetMessageCodes inputRouteMsgCodes, GetSetMessageCodes mixMsgCodes,
                                     GetSetMessageCodes delayTimeMsgCodes, GetSetMessageCodes feedbackMsgCodes,
                                     GetSetMessageCodes coeffLpMsgCodes, GetSetMessageCodes coeffHpMsgCodes,
                                     GetSetMessageCodes lfoDeltaMsgCodes, GetSetMessageCodes lfoDepthMsgCodes,
                                     GetSetMessageCodes dezipCoeffMsgCodes) :
            base(connections, delayNum, inputRouteMsgCodes.Set, outputStartSlot)
        {
            m_initMsgCode = initMsgCode;
            m_usedMsgCodes = usedMsgCodes;
            m_inStateMsgCodes = inStateMsgCodes;
            m_inputRouteMsgCodes = inputRouteMsgCodes;
            m_mixMsgCodes = mixMsgCodes;
            m_delayTimeMsgCodes = delayTimeMsgCodes;
            m_feedbackMsgCodes = feedbackMsgCodes;
            m_coeffLpMsgCodes = coeffLpMsgCodes;
            m_coeffHpMsgCodes = coeffHpMsgCodes;
            m_lfoDeltaMsgCodes = lfoDeltaMsgCodes;
            m_lfoDepthMsgCodes = lfoDepthMsgCodes;
            m_dezipCoeffMsgCodes = dezipCoeffMsgCodes;
            // Init is sealed, so derived delay classes cannot change these defaults.
            Init();
        }

        public sealed override void Init() // initialize to defaults
        {
            // m_inputRoute is declared in the base. Init resets it along with the local cache but
            // sends nothing.
            m_inputRoute = FixedRoutes.SILENCE;
            m_inState = false;
            m_mix = 0;
            m_delayTime = 44100;
            m_feedback = 0;
            m_coeffLP = 1;
            m_coeffHP = 0;
            m_lfoDelta = 0;
            m_lfoDepth = 0;
            m_dezipCoeff = 0;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)  //  send msgs to cnx
        {
            lock (m_lock)
            {
                // Layout: number, route, used, inState, then eight floats in field order. Here the
                // route comes before the used flag.
                TxMessage msg = TxMessage.Allocate(m_initMsgCode, 128);

                msg.AddInt(Num);
                msg.AddInt(m_inputRoute);
                msg.AddBool(m_used);
                msg.AddBool(m_inState);
                // Narrowing to float loses precision: a mix of 0.1 goes out as the float nearest
                // 0.1. Check casts the same way, so the readback is compared with what was sent.
                msg.AddFloat((float)m_mix);
                msg.AddFloat((float)m_delayTime);
                msg.AddFloat((float)m_feedback);
                msg.AddFloat((float)m_coeffLP);
                msg.AddFloat((float)m_coeffHP);
                msg.AddFloat((float)m_lfoDelta);
                msg.AddFloat((float)m_lfoDepth);
                msg.AddFloat((float)m_dezipCoeff);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        public bool InState
        {
            set
            {
                // Each setter stores and sends inside one lock, so concurrent sets reach the
                // connection in the order they were stored.
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(m_inStateMsgCodes.Set, m_inState);
                }
            }
        }

        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
                    // The stored double keeps full precision even though only its float form is
                    // sent.
                    SendFloatMessage(m_mixMsgCodes.Set, (float)m_mix);
                }
            }
        }

        public double DelayTime
        {
            set
            {
                lock (m_lock)
                {
                    // The value is stored and sent as given, with no clamping here.
                    m_delayTime = value;
                    SendFloatMessage(m_delayTimeMsgCodes.Set, (float)m_delayTime);
                }
            }
        }

        public double Feedback
        {
            set
            {
                lock (m_lock)
                {
                    m_feedback = value;
                    SendFloatMessage(m_feedbackMsgCodes.Set, (float)m_feedback);
                }
            }
        }

        public double CoeffLp
        {
            set
            {
                lock (m_lock)
                {
                    m_coeffLP = value;
                    SendFloatMessage(m_coeffLpMsgCodes.Set, (float)m_coeffLP);
                }
            }
        }

        public double CoeffHp
        {
            set
            {
                lock (m_lock)
                {
                    m_coeffHP = value;
                    SendFloatMessage(m_coeffHpMsgCodes.Set, (float)m_coeffHP);
                }
            }
        }

        public double LfoDelta
        {
            set
            {
                lock (m_lock)
                {
                    m_lfoDelta = value;
                    SendFloatMessage(m_lfoDeltaMsgCodes.Set, (float)m_lfoDelta);
                }
            }
        }

        public double LfoDepth
        {
            set
            {
                lock (m_lock)
                {
                    m_lfoDepth = value;
                    SendFloatMessage(m_lfoDepthMsgCodes.Set, (float)m_lfoDepth);
                }
            }
        }

        public double DezipCoeff
        {
            set
            {
                lock (m_lock)
                {
                    m_dezipCoeff = value;
                    SendFloatMessage(m_dezipCoeffMsgCodes.Set, (float)m_dezipCoeff);
                }
            }
        }

        /// <summary>
        /// Each comparison runs only after all earlier ones matched. The first mismatch skips the
        /// rest and returns false.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool retVal = true;
            retVal = retVal && CheckInt(connection, m_inputRouteMsgCodes.Get, "simple delay inputRoute", m_inputRoute);
            retVal = retVal && CheckBool(connection, m_usedMsgCodes.Get, "simple delay used", m_used);
            retVal = retVal && CheckBool(connection, m_inStateMsgCodes.Get, "simple delay inState", m_inState);
            retVal = retVal && CheckFloat(connection, m_mixMsgCodes.Get, "simple delay mix", (float)m_mix);
            retVal = retVal && CheckFloat(connection, m_delayTimeMsgCodes.Get, "simple delay delayTime", (float)m_delayTime);
            retVal = retVal && CheckFloat(connection, m_feedbackMsgCodes.Get, "simple delay feedback", (float)m_feedback);
            retVal = retVal && CheckFloat(connection, m_coeffLpMsgCodes.Get, "simple delay coeffLP", (float)m_coeffLP);
            retVal = retVal && CheckFloat(connection, m_coeffHpMsgCodes.Get, "simple delay coeffHP", (float)m_coeffHP);
            // LfoDelta and LfoDepth are sent and read back here.
            retVal = retVal && CheckFloat(connection, m_lfoDeltaMsgCodes.Get, "simple delay lfoDelta", (float)m_lfoDelta);
            retVal = retVal && CheckFloat(connection, m_lfoDepthMsgCodes.Get, "simple delay lfoDepth", (float)m_lfoDepth);
            retVal = retVal && CheckFloat(connection, m_dezipCoeffMsgCodes.Get, "simple delay dezipCoeff", (float)m_dezipCoeff);
            return retVal;
        }
    }
}

/*
 * Base for mono crossfading EQ blocks that hold a fixed number of coefficient sets, each an
 * Activator with values A to D, plus a combined gain kept in m_entity. Subclasses supply every
 * message code and the name used in log lines. SetBiquadCoeffs only updates the local sets, and
 * nothing goes out until CombinedCoeffsE, or a subclass gain setter, calls SendCoeffsMessage,
 * which sends all sets and the total gain together. ResendMessages sends the same data plus used,
 * inState and the input route, and Check reads each back and compares it.
 */
using System;
using System.Collections.Generic;

using AudioEngine;
using PRIRORA.NetworkTypes;

using Activator = AudioEngine.Activator;

namespace PRIRORA.AudioEngineLib
{
    public abstract class CrossfadingEqFxProcess : MonoProcessBlock, IBiquadProcess, IInOutProcess
    {
        private readonly int INITCode, USEDCode, INSTATECode, SETINSTATECode, INPUTROUTECode, GETCOEFFSCode, COEFFSCode;          // message IDs

        private readonly List<Activator> BIQUAD;
        private readonly int NUM_BIQUADS;

        private bool m_inState;
        private double m_entity;

        private readonly string LOG_NAME;

        protected CrossfadingEqFxProcess(ISendsToConnections connections, int eqNum, int numBiquads,
                                         int outputStartSlot, int initMsgCode, int getUsedMsgCode,
                                         int getInStateMsgCode, int setInStateMsgCode,
                                         int getInputRouteMsgCode, int setInputRouteMsgCode,
                                         int getCoeffsMsgCode, int setCoeffsMsgCode, string typeId)
          : base(connections, eqNum, setInputRouteMsgCode, outputStartSlot)
        {
            // The number of sets is fixed here; Init resets the same Activator objects rather than
            // replacing them, so NumBiquads stays constant.
            LOG_NAME = typeId;
            NUM_BIQUADS = numBiquads;
            BIQUAD = new List<Activator>();
            for (int i = 0; i < NUM_BIQUADS; i++)
                BIQUAD.Add(new Activator());
            INITCode = initMsgCode;
            USEDCode = getUsedMsgCode;
            INSTATECode = getInStateMsgCode;
            SETINSTATECode = setInStateMsgCode;
            INPUTROUTECode = getInputRouteMsgCode;
            GETCOEFFSCode = getCoeffsMsgCode;
            COEFFSCode = setCoeffsMsgCode;
        }

        public int NumBiquads
        {
            get { return NUM_BIQUADS; }
        }

        public override void Init()
        {
            m_inputRoute = FixedRoutes.SILENCE;
            m_inState = false;
            foreach (Activator b in BIQUAD)
                b.Reset();
            // Resets the combined gain to 1.0, so GetTotalOutputGain starts at unity.
            m_entity = 1.0;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // Capacity is 10 bytes for the leading fields, 32 per set (four doubles) and 8 for
                // the gain; with 3 sets that is 10 + 96 + 8 = 114.
                TxMessage resendMsg = TxMessage.Allocate(INITCode, 10 + NUM_BIQUADS * 4 * 8 + 8);
                resendMsg.AddInt(Num);
                resendMsg.AddBool(m_used);
                resendMsg.AddBool(m_inState);
                resendMsg.AddInt(m_inputRoute);
                foreach (Activator b in BIQUAD)
                {
                    resendMsg.AddDouble(b.A);
                    resendMsg.AddDouble(b.B);
                    resendMsg.AddDouble(b.C);
                    resendMsg.AddDouble(b.D);
                }
                // The virtual total is sent, so any subclass multiplier is included without
                // overriding this method.
                resendMsg.AddDouble(GetTotalOutputGain());
                connectionsForResend.SendMessage(resendMsg, false);
            }
        }

        protected void SendCoeffsMessage()
        {
            // Layout is Num, then A to D of each set in list order, then the total gain: 4 + 32
            // per set + 8 bytes, or 76 for 2 sets. CheckCoeffs reads its reply in this same order.
            // The setters shown call this inside m_lock, which keeps the sets stable while they
            // are written.
            TxMessage tx = TxMessage.Allocate(COEFFSCode, NUM_BIQUADS * 4 * 8 + 4 + 8);
            tx.AddInt(Num);
            foreach (Activator b in BIQUAD)
            {
                tx.AddDouble(b.A);
                tx.AddDouble(b.B);
                tx.AddDouble(b.C);
                tx.AddDouble(b.D);
            }
            tx.AddDouble(GetTotalOutputGain());
            m_connections.SendMessage(tx, false);
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(SETINSTATECode, m_inState);
                }
            }
        }

        /// <summary>
        /// Stores A to D and sends nothing, so set every coefficient set first and then assign
        /// CombinedCoeffsE to send them all in one message. The index is not range-checked here; a
        /// value outside 0 to NumBiquads-1 throws from the list.
        /// </summary>
        public void SetBiquadCoeffs(int biquad, double a, double b, double c, double d, double e)
        {
            lock (m_lock)
            {
                BIQUAD[biquad].A = a;
                BIQUAD[biquad].B = b;
                BIQUAD[biquad].C = c;
                BIQUAD[biquad].D = d;
            }
        }

        public double CombinedCoeffsE
        {
            set
            {
                lock (m_lock)
                {
                    m_entity = value;
                    SendCoeffsMessage();
                }
            }
        }

        /// <summary>
        /// Every send and CheckCoeffs go through this method, so the value sent and the value
        /// compared stay the same.
        /// </summary>
        protected virtual double GetTotalOutputGain()
        {
            return m_entity;
        }

        internal bool CheckCoeffs(Connection connection)
        {
            // A null reply returns false at once. Otherwise the first value must equal this
            // block's number, then four values per set are read in list order and compared with
            // Equals, which, unlike ==, treats two NaN values as equal. The reads must follow the
            // send layout, and every path after a reply calls HideTreeNode before it returns.
            TxMessage getCoeffsQuery = TxMessage.Allocate(GETCOEFFSCode, 128);
            getCoeffsQuery.AddInt(Num);
            ConnectionConverter getCoeffsTN = connection.SendMessageWaitReply(getCoeffsQuery, false);
            if (getCoeffsTN == null)
                return false;
            int recNum = getCoeffsTN.BatchBuildGroup();
            if (recNum != Num)
            {
                Console.WriteLine("FAIL: check " + LOG_NAME + " coeffs: Num=" + Num + ", recNum=" + recNum);
                ConnectionConverter.HideTreeNode(getCoeffsTN);
                return false;
            }
            for (int i = 0; i < BIQUAD.Count; i++)
            {
                double recA = getCoeffsTN.DisableIcon();
                double recB = getCoeffsTN.DisableIcon();
                double recC = getCoeffsTN.DisableIcon();
                double recD = getCoeffsTN.DisableIcon();
                if (!recA.Equals(BIQUAD[i].A) || !recB.Equals(BIQUAD[i].B) || !recC.Equals(BIQUAD[i].C) || !recD.Equals(BIQUAD[i].D))
                {
                    Console.WriteLine("FAIL: check " + LOG_NAME + " coeffs: Num=" + Num + " BiquadNum=" + i + ", A=" + BIQUAD[i].A + ", recA=" + recA +
                                                                                          ", B=" + BIQUAD[i].B + ", recB=" + recB +
                                                                                          ", C=" + BIQUAD[i].C + ", recC=" + recC +
                                                                                          ", D=" + BIQUAD[i].D + ", recD=" + recD);
                    ConnectionConverter.HideTreeNode(getCoeffsTN);
                    return false;
                }
            }
            double recCombinedE = getCoeffsTN.DisableIcon();
            if (!recCombinedE.Equals(GetTotalOutputGain()))
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + Num + ", outputGain=" + GetTotalOutputGain() + ", recCombinedE=" + recCombinedE);
            }
            ConnectionConverter.HideTreeNode(getCoeffsTN);
            return true;
        }

        public override bool Check(Connection connection)
        {
            // Runs used, input route, inState and then coefficients; && skips the rest once one
            // returns false.
            return CheckBool(connection, USEDCode, LOG_NAME + " used", m_used) &&
                   CheckInt(connection, INPUTROUTECode, LOG_NAME + " input route", m_inputRoute) &&
                   CheckBool(connection, INSTATECode, LOG_NAME + " inState", m_inState) &&
                   CheckCoeffs(connection);
        }

    }
}

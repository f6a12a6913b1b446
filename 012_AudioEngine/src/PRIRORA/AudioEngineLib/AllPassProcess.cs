/*
 * Models a single-biquad all-pass block that keeps an input route, an in-state flag, four biquad
 * coefficients and a combined E value, and mirrors them to the engine through messages.
 * Coefficients set with SetBiquadCoeffs are only stored. They go out together with the combined E
 * value when CombinedCoeffsE is set, or in a full ResendMessages. Check compares the route, the
 * in-state flag and, under broadcast DSP, the used flag, then AddCheck queries the coefficients
 * back.
 */
using System;
using AudioEngine;

namespace PRIRORA.AudioEngineLib {
    public sealed class AllPassProcess : MonoProcessBlock, IBiquadProcess, IInOutProcess {

        public AllPassProcess(ISendsToConnections connections, int allPassNum)
            : base(connections, allPassNum, 1202, FixedRoutes.ALLPASS_START_SLOT) {

            // The coefficient holder has to exist before Init runs, because Init calls Reset on
            // it.
            m_biquad = new global::AudioEngine.Activator();

            Init();
        }

        public override void Init() {
            m_inputRoute = FixedRoutes.SILENCE;
            m_inState = false;
            m_biquad.Reset();
            m_combinedE = 1.0;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(1200, 128);
                msg.AddInt(Num);
                // The broadcast DSP layout adds the used flag and sends the in-state flag before
                // the input route. The other layout sends the route and then the in-state flag.
                // Both continue with the same coefficient block, so switching the option changes
                // where each leading field sits in the message.
                if (Options.Options.UsesBroadcastDsp)
                {
                    msg.AddBool(m_used);
                    msg.AddBool(m_inState);
                    msg.AddInt(m_inputRoute);
                }
                else
                {
                    msg.AddInt(m_inputRoute);
                    msg.AddBool(m_inState);
                }
                msg.AddDouble(m_biquad.A);
                msg.AddDouble(m_biquad.B);
                msg.AddDouble(m_biquad.C);
                msg.AddDouble(m_biquad.D);
                msg.AddDouble(m_combinedE);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        public bool InState {
            set {
                lock (m_lock) {
                    m_inState = value;
                    SendBoolMessage(1204, m_inState);
                }
            }
        }

        /// <summary>
        /// Stores A to D under the lock without sending anything. For the engine to receive them,
        /// the caller has to follow up by setting CombinedCoeffsE or by calling ResendMessages.
        /// </summary>
        public void SetBiquadCoeffs(double a, double b, double c, double d, double e) {
            lock (m_lock) {
                m_biquad.A = a;
                m_biquad.B = b;
                m_biquad.C = c;
                m_biquad.D = d;
            }
        }
        /// <summary>
        /// Only biquad 0 exists, matching NumBiquads of 1. Any other number throws
        /// ArgumentException before anything is stored.
        /// </summary>
        void IBiquadProcess.SetBiquadCoeffs(int num, double a, double b, double c, double d, double e) {
            if (0 != num) {
                throw new ArgumentException("AllPassProcess: SetBiquadCoeffs passed non-zero biquad number");
            }
            SetBiquadCoeffs(a, b, c, d, e);
        }
        int IBiquadProcess.NumBiquads => 1;

        public double CombinedCoeffsE {
            set {
                lock (m_lock) {
                    m_combinedE = value;
                    // This runs inside the lock taken by the setter, so the four coefficients and
                    // E are sent as one consistent set.
                    CheckAllPassCoeffs();
                }
            }
        }

        private void CheckAllPassCoeffs() {
            TxMessage msg = TxMessage.Allocate(1206, 128);
            msg.AddInt(Num);
            msg.AddDouble(m_biquad.A);
            msg.AddDouble(m_biquad.B);
            msg.AddDouble(m_biquad.C);
            msg.AddDouble(m_biquad.D);
            msg.AddDouble(m_combinedE);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends query 1207 for this block and reads the reply. A null reply fails the check, and a
        /// reply whose first value is not this block's number is logged and fails. Once a reply has
        /// been received, HideTreeNode is called on it on every return path.
        /// </summary>
        internal bool AddCheck(Connection connection) {
            TxMessage msg = TxMessage.Allocate(1207, 128);
            msg.AddInt(Num);
            var treeNodeInstance = connection.SendMessageWaitReply(msg, false);
            if (null == treeNodeInstance) {
                return false;
            }
            int recNum = treeNodeInstance.BatchBuildGroup();
            if (recNum != Num) {
                Console.WriteLine("FAIL: check All Pass coeffs: Num=" + Num + ", recNum=" + recNum);
                global::AudioEngine.ConnectionConverter.HideTreeNode(treeNodeInstance);
                return false;
            }
            double recA = treeNodeInstance.DisableIcon();
            double recB = treeNodeInstance.DisableIcon();
            double recC = treeNodeInstance.DisableIcon();
            double recD = treeNodeInstance.DisableIcon();
            // The comparison uses double Equals, so each value must match exactly, with no
            // tolerance. Any change in a coefficient on its way back reports a failure.
            if (!recA.Equals(m_biquad.A) || !recB.Equals(m_biquad.B) || !recC.Equals(m_biquad.C) || !recD.Equals(m_biquad.D)) {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + Num + ", A=" + m_biquad.A + ", recA=" + recA + ", B=" + m_biquad.B + ", recB=" + recB + ", C=" + m_biquad.C + ", recC=" + recC + ", D=" + m_biquad.D + ", recD=" + recD);
                global::AudioEngine.ConnectionConverter.HideTreeNode(treeNodeInstance);
                return false;
            }
            double recCombinedE = treeNodeInstance.DisableIcon();
            if (!recCombinedE.Equals(m_combinedE)) {
                Console.WriteLine("FAIL: check All Pass coeffs: Num=" + Num + ", combinedE=" + m_combinedE + ", recCombinedE=" + recCombinedE);
            }
            global::AudioEngine.ConnectionConverter.HideTreeNode(treeNodeInstance);
            return true;
        }

        public override bool Check(Connection connection) {
            bool ok = CheckInt(connection, 1203, "All Pass input route", m_inputRoute);
            ok &= CheckBool(connection, 1205, "All Pass inState", m_inState);
            if (Options.Options.UsesBroadcastDsp)
            {
                ok &= CheckBool(connection, 1209, "All Pass used", m_used);
            }
            // The &= operator keeps running the remaining checks after one fails, so every value
            // is queried on each call.
            ok &= AddCheck(connection);               
            return ok;
        }

        private bool m_inState;
        private readonly global::AudioEngine.Activator m_biquad;
        private double m_combinedE;
    }

}

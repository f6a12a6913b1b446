/*
 * Models a three-input adder block and keeps a local copy of its input routes and gains. Each
 * setter updates a field and sends a matching message while holding m_lock. ResendMessages packs
 * the whole state into one message, and Check queries each value back and compares it with the
 * local copy. Inputs are addressed by index 0, 1 and 2, which map to the A, B and C fields.
 */
namespace PRIRORA.AudioEngineLib {
    public class AdderProcess : ProcessBlock, IGainProcess {
        public AdderProcess(ISendsToConnections connections, int adderNum)
            : base(connections, adderNum) {
            Init();
        }

        public override void Init() {
            m_inputRouteA = FixedRoutes.SILENCE;
            m_inputRouteB = FixedRoutes.SILENCE;
            m_inputRouteC = FixedRoutes.SILENCE;
            m_gainA = 0.0;
            m_gainB = 0.0;
            m_gainC = 0.0;
        }

        public override int NumOutputs => 1;

        public override int NumInputs => 3;

        /// <summary>
        /// The output argument is ignored. The slot is the adder base slot offset by the block
        /// number, so adder 3 uses ADDER_START_SLOT + 3.
        /// </summary>
        public override int GetOutputSlot(int output) {
            return FixedRoutes.ADDER_START_SLOT + m_num;
        }

        /// <summary>
        /// After the block number, each input is written as an index, route and gain triplet in the
        /// order 0, 1, 2. The gains are narrowed from double to float.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend) {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(1000, 128);
                msg.AddInt(Num);
                msg.AddInt(0);
                msg.AddInt(m_inputRouteA);
                msg.AddFloat((float)m_gainA);
                msg.AddInt(1);
                msg.AddInt(m_inputRouteB);
                msg.AddFloat((float)m_gainB);
                msg.AddInt(2);
                msg.AddInt(m_inputRouteC);
                msg.AddFloat((float)m_gainC);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// An index other than 0, 1 or 2 falls through every branch, so nothing is stored and no
        /// message is sent.
        /// </summary>
        public override void SetInputRoute(int input, int route) {
            lock (m_lock) {
                if (input == 0) {
                    m_inputRouteA = route;
                    SendIntIntMessage(1002, 0, m_inputRouteA);
                } else if (input == 1) {
                    m_inputRouteB = route;
                    SendIntIntMessage(1002, 1, m_inputRouteB);
                } else if (input == 2) {
                    m_inputRouteC = route;
                    SendIntIntMessage(1002, 2, m_inputRouteC);
                }
            }
        }

        /// <summary>
        /// An unknown input index returns the silence route rather than throwing.
        /// </summary>
        public override int GetInputRoute(int input) {
            int retVal = FixedRoutes.SILENCE;
            lock (m_lock) {
                if (input == 0) {
                    retVal = m_inputRouteA;
                } else if (input == 1) {
                    retVal = m_inputRouteB;
                } else if (input == 2) {
                    retVal = m_inputRouteC;
                }
            }
            return retVal;
        }

        public int InputRouteB {
            set => SetInputRoute(1, value);
        }
        public int InputRouteC {
            set => SetInputRoute(2, value);
        }

        /// <summary>
        /// This setter drives input 0, the A gain, and sends message 1004 with index 0.
        /// </summary>
        public double Gain {
            set {
                lock (m_lock) {
                    m_gainA = value;
                    SendIntFloatMessage(1004, 0, (float)m_gainA);
                }
            }
        }

        public double GainB {
            set {
                lock (m_lock) {
                    m_gainB = value;
                    SendIntFloatMessage(1004, 1, (float)m_gainB);
                }
            }
        }

        public double GainC {
            set {
                lock (m_lock) {
                    m_gainC = value;
                    SendIntFloatMessage(1004, 2, (float)m_gainC);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first mismatch, so later values are not queried once
        /// one fails. Each check ID is one above the matching set ID (1002 to 1003, 1004 to 1005).
        /// Gains are compared after the same float narrowing used when sending, so rounding from
        /// the cast does not cause a false mismatch.
        /// </summary>
        public override bool Check(Connection connection) {
            return true
            && CheckSIntIntInt(connection, 1003, "adder input route", 0, 0, m_inputRouteA)
            && CheckSIntIntInt(connection, 1003, "adder input route B", 1, 1, m_inputRouteB)
            && CheckSIntIntInt(connection, 1003, "adder input route C", 2, 2, m_inputRouteC)
            && CheckSIntIntFloat(connection, 1005, "adder gain", 0, 0, (float)m_gainA)
            && CheckSIntIntFloat(connection, 1005, "adder gain B", 1, 1, (float)m_gainB)
            && CheckSIntIntFloat(connection, 1005, "adder gain C", 2, 2, (float)m_gainC);
        }

        private int m_inputRouteA;
        private int m_inputRouteB;
        private int m_inputRouteC;
        private double m_gainA;
        private double m_gainB;
        private double m_gainC;
    }

}

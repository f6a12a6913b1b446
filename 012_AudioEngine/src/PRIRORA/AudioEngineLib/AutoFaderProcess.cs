/*
 * Models an auto-fader block that holds a float gain and an input route. Gain changes are sent as
 * message 7204 and checked with 7205, the route is checked with 7203, and ResendMessages restores
 * both values in one message.
 */
namespace PRIRORA.AudioEngineLib {
    public sealed class AutoFaderProcess : FaderProcessBlock {

        public AutoFaderProcess(ISendsToConnections connections, int num)
            : base(connections, num, 7202, FixedRoutes.AUTO_FADER_START_SLOT) {
            Init();
        }

        public override void Init() {
            m_inputRoute = FixedRoutes.SILENCE;
            m_gain = 0.0f;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(7200, 128);
                // The block number and route are sent as unsigned values. Check casts the route
                // the same way, so the comparison matches what was sent.
                msg.AddUInt((uint)Num);
                msg.AddUInt((uint)m_inputRoute);
                msg.AddFloat(m_gain);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        public override double Gain {
            get => m_gain; set {
                lock (m_lock) {
                    // The double is narrowed to float on set, so the getter returns the narrowed
                    // value rather than exactly what was assigned.
                    m_gain = (float)value;
                    SendFloatMessage(7204, m_gain);
                }
            }
        }


        public override bool Check(Connection connection) {
            bool ok = CheckUInt(connection, 7203, "AutoFader inputRoute", (uint)m_inputRoute);
            ok &= CheckFloat(connection, 7205, "AutoFader gain", m_gain);
            return ok;
        }

        private float m_gain;
    }
}

/*
 * Holds the settings shared by an auto-mix group: slave depth in dB, attack and release times in
 * ms, and how the group sum is formed. The block has no audio inputs or outputs. Each property
 * setter stores its value and sends its own message under m_lock. ResendMessages restores all four
 * values in one message, and Check reads each one back.
 */
namespace PRIRORA.AudioEngineLib {
    public class AutoMixGroupProcess : ProcessBlock {
        /// <summary>
        /// Values are sent as their int value, so Envelope is 0 and Signal is 1. Reordering the
        /// members changes what is sent.
        /// </summary>
        public enum GroupSumMethod : int {
            Envelope,
            Signal
        }

        public AutoMixGroupProcess(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum) {
            Init();
        }

        /// <summary>
        /// The defaults are a 10 ms attack and a 50 ms release. The sum method is reset to Envelope.
        /// </summary>
        public sealed override void Init() {
            m_slaveDepthDb = 0.0f;
            m_attackMs = 10.0f;
            m_releaseMs = 50.0f;
            m_sumMethod = GroupSumMethod.Envelope;
        }

        public override int NumOutputs => 0;

        public override int NumInputs => 0;

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(7301, 128);
                msg.AddInt(Num);
                msg.AddFloat(m_slaveDepthDb);
                msg.AddFloat(m_attackMs);
                msg.AddFloat(m_releaseMs);
                // Field order is the message layout: block number, slave depth, attack, release,
                // then the sum method as an int.
                msg.AddInt((int)m_sumMethod);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        public float SlaveDepthDb {
            get => m_slaveDepthDb; set {
                lock (m_lock) {
                    m_slaveDepthDb = value;
                    SendFloatMessage(7314, m_slaveDepthDb);
                }
            }
        }

        public float AttackMs {
            get => m_attackMs; set {
                lock (m_lock) {
                    m_attackMs = value;
                    SendFloatMessage(7316, m_attackMs);
                }
            }
        }

        public float ReleaseMs {
            get => m_releaseMs; set {
                lock (m_lock) {
                    m_releaseMs = value;
                    SendFloatMessage(7318, m_releaseMs);
                }
            }
        }

        public GroupSumMethod SumMethod {
            get => m_sumMethod; set {
                lock (m_lock) {
                    m_sumMethod = value;
                    SendIntMessage(7320, (int)m_sumMethod);
                }
            }
        }

        /// <summary>
        /// Each check ID is one above its set ID (7314 to 7315, and so on). The &amp;= operator
        /// makes all four queries run even if one fails.
        /// </summary>
        public override bool Check(Connection connection) {
            bool ok = CheckFloat(connection, 7315, "AutoMix group slave depth", m_slaveDepthDb);
            ok &= CheckFloat(connection, 7317, "AutoMix group attack", m_attackMs);
            ok &= CheckFloat(connection, 7319, "AutoMix group release", m_releaseMs);
            ok &= CheckInt(connection, 7321, "AutoMix group sum method", (int)m_sumMethod);
            return ok;
        }

        private float m_slaveDepthDb;
        private float m_attackMs;
        private float m_releaseMs;
        private GroupSumMethod m_sumMethod;
    }
}

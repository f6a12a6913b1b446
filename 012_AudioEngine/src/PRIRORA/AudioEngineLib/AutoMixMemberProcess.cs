/*
 * Models one member of an auto-mixer. It has twelve input legs, each with a route and an optional
 * auto-fader index, plus an owning group, a weight in dB, a slave flag and a read/write state. It
 * reports two meters, gate gain then auto gain, whose list order matches the index constants 0 and
 * 1. Per-leg setters validate the index, store the value under m_lock and send a message.
 * ResendMessages sends the full state in one message, and Check compares the settings and every
 * leg.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib {
    public class AutoMixMemberProcess : MeteredProcessBlock {
        public const int MaxLegsPerAutoMixMember = 12;
        public const int GateGainMeterIndex = 0;
        public const int AutoGainMeterIndex = 1;
        /// <summary>
        /// This sentinel is stored and sent for a leg with no auto-fader, and GetAutoFaderIndex
        /// reports it to callers as null.
        /// </summary>
        private const int NoAutoFader = -1;

        public enum ReadWriteState : int {
            Off,
            WriteOnly,
            ReadAndWrite
        }

        public AutoMixMemberProcess(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum, CreateMeterIds(blockNum)) {
            Init();
        }

        /// <summary>
        /// Static because it is called in the base constructor argument list, where instance
        /// members cannot be used yet.
        /// </summary>
        private static List<MeterID> CreateMeterIds(int num) {
            return new List<MeterID> {
                new MeterID(MeterType.AutoMixerGateGain, num),
                new MeterID(MeterType.AutoMixerAutoGain, num)
            };
        }

        public sealed override void Init() {
            for (int i = 0; i < MaxLegsPerAutoMixMember; i++) {
                m_inputRouting[i] = FixedRoutes.SILENCE;
                m_autoFaderIndexes[i] = NoAutoFader;
            }
            m_ownerIndex = 0;
            m_weightDb = 0.0f;
            m_isSlave = false;
            m_readWrite = ReadWriteState.Off;
        }

        /// <summary>
        /// The message carries the block number, the used flag, all twelve routes, all twelve
        /// auto-fader indexes, then the group, weight, slave flag and read/write state. Its length
        /// therefore grows with MaxLegsPerAutoMixMember.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend) {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(7300, 128);
                msg.AddInt(Num);
                msg.AddBool(m_used);
                foreach (int route in m_inputRouting) {
                    msg.AddInt(route);
                }
                foreach (int index in m_autoFaderIndexes) {
                    msg.AddInt(index);
                }
                msg.AddInt(m_ownerIndex);
                msg.AddFloat(m_weightDb);
                msg.AddBool(m_isSlave);
                msg.AddInt((int)m_readWrite);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        public override int NumOutputs => 0;

        public override int NumInputs => MaxLegsPerAutoMixMember;

        /// <summary>
        /// An index outside 0 to 11 raises an assertion. If execution continues, the method returns
        /// the silence route.
        /// </summary>
        public override int GetInputRoute(int input) {
            if (input >= 0 && input < NumInputs) {
                return m_inputRouting[input];
            }
            PriroraAssert.Assert(false, "AutoMixMemberProcess.GetInputRoute: invalid input " + input);
            return FixedRoutes.SILENCE;
        }

        public override void SetInputRoute(int input, int route) {
            if (input >= 0 && input < NumInputs) {
                lock (m_lock) {
                    m_inputRouting[input] = route;
                    SendIntIntMessage(7302, input, m_inputRouting[input]);
                }
            } else {
                PriroraAssert.Assert(false, "AutoMixMemberProcess.SetInputRoute: invalid input " + input);
            }
        }

        /// <summary>
        /// A null index is stored and sent as -1, so passing -1 explicitly has the same effect as
        /// passing null. An out-of-range input asserts and changes nothing.
        /// </summary>
        public void SetAutoFaderIndex(int input, int? autoFaderIndex) {
            if (input >= 0 && input < NumInputs) {
                lock (m_lock) {
                    m_autoFaderIndexes[input] = autoFaderIndex ?? NoAutoFader;
                    SendIntIntMessage(7304, input, m_autoFaderIndexes[input]);
                }
            } else {
                PriroraAssert.Assert(false, "AutoMixMemberProcess.SetAutoFaderIndex: invalid input " + input);
            }
        }

        /// <summary>
        /// Maps the -1 sentinel back to null. For example, a leg set with SetAutoFaderIndex(3, 5)
        /// returns 5, and a leg left at its Init value returns null.
        /// </summary>
        public int? GetAutoFaderIndex(int input) {
            int? retVal;
            if (input >= 0 && input < NumInputs) {
                lock (m_lock) {
                    retVal = m_autoFaderIndexes[input] != NoAutoFader ? m_autoFaderIndexes[input] : (int?)null;
                }
            } else {
                retVal = null;
                PriroraAssert.Assert(false, "AutoMixMemberProcess.GetAutoFaderIndex: invalid input " + input);
            }
            return retVal;
        }

        /// <summary>
        /// Group is backed by m_ownerIndex and is sent as message 7306.
        /// </summary>
        public int Group {
            get => m_ownerIndex; set {
                lock (m_lock) {
                    m_ownerIndex = value;
                    SendIntMessage(7306, m_ownerIndex);
                }
            }
        }

        public float WeightDb {
            get => m_weightDb; set {
                lock (m_lock) {
                    m_weightDb = value;
                    SendFloatMessage(7308, m_weightDb);
                }
            }
        }

        public bool IsSlave {
            get => m_isSlave; set {
                lock (m_lock) {
                    m_isSlave = value;
                    SendBoolMessage(7310, m_isSlave);
                }
            }
        }

        public ReadWriteState ReadWrite {
            get => m_readWrite; set {
                lock (m_lock) {
                    m_readWrite = value;
                    SendIntMessage(7312, (int)m_readWrite);
                }
            }
        }

        /// <summary>
        /// The &amp;= operator keeps the checks running after a failure. With twelve legs this
        /// makes 4 + 24 = 28 queries per call.
        /// </summary>
        public override bool Check(Connection connection) {
            bool ok = CheckInt(connection, 7307, "AutoMix member group", m_ownerIndex);
            ok &= CheckFloat(connection, 7309, "AutoMix member weight", m_weightDb);
            ok &= CheckBool(connection, 7311, "AutoMix member isSlave", m_isSlave);
            ok &= CheckInt(connection, 7313, "AutoMix member readWrite", (int)m_readWrite);
            for (int ii = 0; ii < MaxLegsPerAutoMixMember; ii++) {
                ok &= CheckSIntIntInt(connection, 7303, "AutoMix member inputRoute " + ii, ii, ii, m_inputRouting[ii]);
                ok &= CheckSIntIntInt(connection, 7305, "AutoMix member autoFader " + ii, ii, ii, m_autoFaderIndexes[ii]);
            }
            return ok;
        }

        private int m_ownerIndex;
        private float m_weightDb;
        private bool m_isSlave;
        private ReadWriteState m_readWrite;
        private readonly int[] m_inputRouting = new int[MaxLegsPerAutoMixMember];
        private readonly int[] m_autoFaderIndexes = new int[MaxLegsPerAutoMixMember];
    }
}

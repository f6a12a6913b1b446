/*
 * Models a compressor block with a main input, a sidechain feed, and dynamics settings including
 * threshold, ratio, attack, release, hold, makeup gain, knee, and sidechain read and write groups.
 * Each setter here stores one value under m_lock and sends one message. ResendMessages packs the
 * full state into message 700. Check reads each value back in a fixed order and stops at the first
 * mismatch.
 */
namespace PRIRORA.AudioEngineLib {
    public class CompProcess : DynProcessBlock, IInOutProcess, IFormattableProcess {

        /// <summary>
        /// Init puts this value into the sample rate, which is then sent and checked like any other
        /// field.
        /// </summary>
        public const double INIT_SAMPLE_RATE = 99999;

        /// <summary>
        /// The first six numbers sit one below check IDs used in Check (705, 707, 727, 729, 731 and
        /// 743), which follows the set-then-check pairing of the setters in this class.
        /// </summary>
        public CompProcess(ISendsToConnections connections, int compNum)
            : base(connections, compNum,
                  704, 706, 726, 728, 730, 742,
                  FixedRoutes.COMP_START_SLOT, FixedRoutes.COMP_KEY_START_SLOT,
                  1) {
            Init();
        }

        public override void Init() {
            m_inputRoute = FixedRoutes.SILENCE;
            m_sidechainRoute = FixedRoutes.SILENCE;
            m_inState = false;
            m_peakMode = false;
            m_enableWarmth = false;
            m_sampleRate = INIT_SAMPLE_RATE;
            m_threshold = 0.0;
            m_ratio = 0.0;
            m_attack = 0.0;
            m_release = 0.0;
            m_holdSamples = 0;
            m_gain = 0.0;

            m_filtIn = false;
            m_HpfFreqW0 = 1.0;
            m_LpfFreqW0 = 1.0;

            // Both sidechain groups default to the block's own number, so compressor 4 writes and
            // reads group 4 until a setter changes it.
            m_sidechainWriteGroup = (uint)Num;
            m_sidechainReadGroup = (uint)Num;
            m_knee = 0.0;
        }

        /// <summary>
        /// Field order is the message layout, so inserting a field shifts every field after it.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend) {
            lock (m_lock) {
                TxMessage msg = TxMessage.Allocate(700, 128);
                msg.AddInt(Num);
                msg.AddBool(m_inState);
                msg.AddInt(m_inputRoute);
                // The sidechain slot carries GetSidechainFeedRoute() rather than the stored
                // sidechain route. Check compares the same call, so both sides use whatever that
                // method returns.
                msg.AddInt(GetSidechainFeedRoute());
                msg.AddBool(m_peakMode);
                msg.AddBool(m_enableWarmth);
                // The sample rate is the only value sent as a double. The other real-valued
                // settings are narrowed to float.
                msg.AddDouble(m_sampleRate);
                msg.AddFloat((float)m_threshold);
                msg.AddFloat((float)m_ratio);
                msg.AddFloat((float)m_attack);
                msg.AddFloat((float)m_release);
                msg.AddInt(m_holdSamples);
                msg.AddFloat((float)m_gain);
                msg.AddBool(m_filtIn);
                msg.AddFloat((float)m_HpfFreqW0);
                msg.AddFloat((float)m_LpfFreqW0);
                // Group numbers are sent as unsigned ints, matching the uint WriteGroup and
                // ReadGroup setters.
                msg.AddUInt(m_sidechainWriteGroup);
                msg.AddUInt(m_sidechainReadGroup);
                msg.AddFloat((float)m_knee);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        public bool InState {
            set {
                lock (m_lock) {
                    m_inState = value;
                    SendBoolMessage(702, m_inState);
                }
            }
        }

        public bool PeakMode {
            set {
                lock (m_lock) {
                    m_peakMode = value;
                    SendBoolMessage(710, m_peakMode);
                }
            }
        }

        public bool EnableWarmth {
            set {
                lock (m_lock) {
                    m_enableWarmth = value;
                    SendBoolMessage(740, m_enableWarmth);
                }
            }
        }

        /// <summary>
        /// Values are kept as double, but the message and the check both use the float cast. A set
        /// value and its check therefore agree even when the cast rounds.
        /// </summary>
        public double Threshold {
            set {
                lock (m_lock) {
                    m_threshold = value;
                    SendFloatMessage(712, (float)m_threshold);
                }
            }
        }

        public double Ratio {
            set {
                lock (m_lock) {
                    m_ratio = value;
                    SendFloatMessage(714, (float)m_ratio);
                }
            }
        }

        public double Attack {
            set {
                lock (m_lock) {
                    m_attack = value;
                    SendFloatMessage(716, (float)m_attack);
                }
            }
        }

        public double Release {
            set {
                lock (m_lock) {
                    m_release = value;
                    SendFloatMessage(718, (float)m_release);
                }
            }
        }

        /// <summary>
        /// The hold time is an integer sample count and is sent as an int without conversion.
        /// </summary>
        public int HoldSamples {
            set {
                lock (m_lock) {
                    m_holdSamples = value;
                    SendIntMessage(720, m_holdSamples);
                }
            }
        }

        public double MakeupGain {
            set {
                lock (m_lock) {
                    m_gain = value;
                    SendFloatMessage(724, (float)m_gain);
                }
            }
        }

        public uint WriteGroup {
            set {
                lock (m_lock) {
                    m_sidechainWriteGroup = value;
                    SendUIntMessage(732, m_sidechainWriteGroup);
                }
            }
        }

        public uint ReadGroup {
            set {
                lock (m_lock) {
                    m_sidechainReadGroup = value;
                    SendUIntMessage(734, m_sidechainReadGroup);
                }
            }
        }

        public double Knee {
            set {
                lock (m_lock) {
                    m_knee = value;
                    SendFloatMessage(736, (float)m_knee);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first mismatching value, so later values are not
        /// queried. Where a setter exists, the check ID is one above its set ID, for example
        /// threshold 712 and 713, and knee 736 and 737.
        /// </summary>
        public override bool Check(Connection connection) {
            return true
            && CheckInt(connection, 705, "comp input route", m_inputRoute)
            && CheckInt(connection, 707, "comp sidechain input route", GetSidechainFeedRoute())
            && CheckBool(connection, 703, "comp inState", m_inState)
            && CheckDouble(connection, 743, "comp sample rate", m_sampleRate)
            && CheckBool(connection, 711, "comp peakMode", m_peakMode)
            && CheckBool(connection, 741, "comp enableWarmth", m_enableWarmth)
            && CheckFloat(connection, 713, "comp threshold", (float)m_threshold)
            && CheckFloat(connection, 715, "comp ratio", (float)m_ratio)
            && CheckFloat(connection, 717, "comp attack", (float)m_attack)
            && CheckFloat(connection, 719, "comp release", (float)m_release)
            && CheckInt(connection, 721, "comp holdSamples", m_holdSamples)
            && CheckFloat(connection, 725, "comp gain", (float)m_gain)
            && CheckBool(connection, 727, "comp filt in", m_filtIn)
            && CheckFloat(connection, 729, "comp HPF freqW0", (float)m_HpfFreqW0)
            && CheckFloat(connection, 731, "comp LPF freqW0", (float)m_LpfFreqW0)
            && CheckUInt(connection, 733, "comp sidechain write group", m_sidechainWriteGroup)
            && CheckUInt(connection, 735, "comp sidechain read group", m_sidechainReadGroup)
            && CheckFloat(connection, 737, "comp knee", (float)m_knee);
        }

        private bool m_inState;
        private bool m_peakMode;
        private bool m_enableWarmth;
        private double m_threshold;
        private double m_ratio;
        private double m_attack;
        private double m_release;
        private int m_holdSamples;
        private double m_gain;
        private uint m_sidechainWriteGroup;
        private uint m_sidechainReadGroup;
        private double m_knee;
    }
}

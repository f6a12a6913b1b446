/*
 * Mirrors the settings of one single-input, single-output Blitzer processing block and keeps a
 * remote processor in step with them. Each property setter stores its value and sends a one-field
 * message under m_lock. ResendMessages packs the whole state into one message for a connection,
 * and Check compares each stored value with what a connection reports, using an id one above the
 * matching setter's id. Init restores the defaults and is run by the constructor. Blocks are told
 * apart by Num, which picks their output slot, their default read and write groups and their three
 * meters.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public sealed class BlitzerProcess : MeteredProcessBlock, IInOutProcess, IFormattableProcess
    {
        /// <summary>
        /// Position of each meter within a block's list of three meters. GetMeterIndex turns a
        /// value into that offset.
        /// </summary>
        public enum MeterType
        {
            CompGain = 0,
            AttackMod,
            Saturation
        }

        public BlitzerProcess(
            ISendsToConnections connections,
            int blockNum)
            : base(connections, blockNum, CreateMeterIds(blockNum))
        {
            Init();
        }

        /// <summary>
        /// Number of meters each block owns. It has to match the number of MeterType values, or
        /// GetMeterIndex offsets would fall outside the block's own range.
        /// </summary>
        static int metersPerBlock = 3;
        public static int GetMeterIndex(MeterType type) => (int)type;
        /// <summary>
        /// Gives each block its own consecutive run of meter numbers so that blocks do not overlap.
        /// Block 2 gets Range(6, 3), that is meters 6, 7 and 8, each wrapped in a MeterID with the
        /// same first argument. This is static because it runs in the base constructor call, before
        /// the instance exists.
        /// </summary>
        static List<MeterID> CreateMeterIds(int blockNum) => Enumerable.Range(metersPerBlock * blockNum, metersPerBlock).Select(meter => new MeterID(48, meter)).ToList();

        public override int NumInputs => 1;

        public override int NumOutputs => 1;

        /// <summary>
        /// Called from the constructor and again whenever a block should return to its defaults.
        /// The read and write groups start equal to the block's own Num, so block 5 reads and
        /// writes group 5 until changed. Init itself sends no messages; the values reach the
        /// processor through ResendMessages.
        /// </summary>
        public override void Init()
        {
            m_inputState = false;
            // The route is stored as uint, so the int value is cast here and cast back in
            // GetInputRoute. An int to uint to int round trip returns the same int.
            m_inputRoute = (uint)FixedRoutes.SILENCE;
            m_readGroup = (uint)Num;
            m_writeGroup = (uint)Num;
            m_inputGainRQuantifier = 0.0f;
            m_outputGainRQuantifier = 0.0f;
            m_attackRQuantifier = 1.0f;
            // These are the defaults for a freshly used block. m_ratio returns to the value a
            // newly constructed block starts with.
            m_ratio = default(BlitzerNominalRatio);
            m_releaseRQuantifier = 100.0f;
            m_attackModificationRQuantifier = 0.0f;
            m_saturationRQuantifier = 0.0f;
            m_highPassFilterRQuantifier = 10.0f;
            m_bellFilterRQuantifier = 1000.0f;
            m_bellGainRQuantifier = 0.0f;
            m_bellQRQuantifier = 1.0f;
            m_dryTrimRQuantifier = 0.0f;
            m_wetMixRQuantifier = 0.0f;
        }

        /// <summary>
        /// Packs the block number, the used flag and every setting into one message in a fixed
        /// order. The order of the Add calls is the layout the receiver reads, so a field must be
        /// added, removed or moved together with the receiving side. m_lock stops a setter from
        /// changing a field while the message is being built.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(9900, 128);

                msg.AddUInt((uint)Num);
                msg.AddBool(m_used);
                msg.AddBool(m_inputState);
                msg.AddUInt(m_inputRoute);
                msg.AddUInt(m_readGroup);
                msg.AddUInt(m_writeGroup);
                // The ratio travels as its underlying number, the same cast the Ratio setter and
                // Check use.
                msg.AddUInt((uint)m_ratio);
                msg.AddFloat(m_inputGainRQuantifier);
                msg.AddFloat(m_outputGainRQuantifier);
                msg.AddFloat(m_attackRQuantifier);
                msg.AddFloat(m_releaseRQuantifier);
                msg.AddFloat(m_attackModificationRQuantifier);
                msg.AddFloat(m_saturationRQuantifier);
                msg.AddFloat(m_highPassFilterRQuantifier);
                msg.AddFloat(m_bellFilterRQuantifier);
                msg.AddFloat(m_bellGainRQuantifier);
                msg.AddFloat(m_bellQRQuantifier);
                msg.AddFloat(m_dryTrimRQuantifier);
                msg.AddFloat(m_wetMixRQuantifier);
                connectionsForResend.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// The block has a single input, so the input argument is ignored and every call replaces
        /// that one route.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute = (uint)route;
                SendUIntMessage(9906, m_inputRoute);
            }
        }

        /// <summary>
        /// Returning from inside the lock is fine: the lock is released when the method leaves the
        /// block.
        /// </summary>
        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return (int)m_inputRoute;
            }
        }

        /// <summary>
        /// Gives each block one slot past the start slot. For block 4, output 0 this is
        /// BLITZER_START_SLOT + 4 * 1 + 0.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.BLITZER_START_SLOT + Num * NumOutputs + output;
        }

        /// <summary>
        /// Every setter below follows the same pattern: it stores the value and sends it while
        /// holding m_lock. This keeps the stored value and the sent messages in the same order when
        /// several threads set one property. The getters return the field without taking the lock.
        /// </summary>
        public bool InState
        {
            get { return m_inputState; }
            set
            {
                lock (m_lock)
                {
                    m_inputState = value;
                    SendBoolMessage(9904, value);
                }
            }
        }

        public uint ReadGroup
        {
            get { return m_readGroup; }
            set
            {
                lock (m_lock)
                {
                    m_readGroup = value;
                    SendUIntMessage(9908, value);
                }
            }
        }

        public uint WriteGroup
        {
            get { return m_writeGroup; }
            set
            {
                lock (m_lock)
                {
                    m_writeGroup = value;
                    SendUIntMessage(9910, value);
                }
            }
        }

        /// <summary>
        /// The stored enum and the sent uint always come from the same value, so Check can compare
        /// the two after the same cast.
        /// </summary>
        public BlitzerNominalRatio Ratio
        {
            get { return m_ratio; }
            set
            {
                lock (m_lock)
                {
                    m_ratio = value;
                    SendUIntMessage(9916, (uint)value);
                }
            }
        }

        /// <summary>
        /// The float settings below are each sent with their own setter id and checked with that id
        /// plus one. ResendMessages sends them in a different order from their ids, so the Add
        /// order there, not the ids, sets the resend layout.
        /// </summary>
        public float InputGainDb
        {
            get { return m_inputGainRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_inputGainRQuantifier = value;
                    SendFloatMessage(9912, value);
                }
            }
        }

        public float OutputGainDb
        {
            get { return m_outputGainRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_outputGainRQuantifier = value;
                    SendFloatMessage(9914, value);
                }
            }
        }

        public float AttackMs
        {
            get { return m_attackRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_attackRQuantifier = value;
                    SendFloatMessage(9918, value);
                }
            }
        }

        public float ReleaseMs
        {
            get { return m_releaseRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_releaseRQuantifier = value;
                    SendFloatMessage(9920, value);
                }
            }
        }

        public float AttackModificationPercent
        {
            get { return m_attackModificationRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_attackModificationRQuantifier = value;
                    SendFloatMessage(9922, value);
                }
            }
        }

        public float SaturationPercent
        {
            get { return m_saturationRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_saturationRQuantifier = value;
                    SendFloatMessage(9924, value);
                }
            }
        }

        public float HpfFreqHz
        {
            get { return m_highPassFilterRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_highPassFilterRQuantifier = value;
                    SendFloatMessage(9926, value);
                }
            }
        }

        public float BellFreqHz
        {
            get { return m_bellFilterRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_bellFilterRQuantifier = value;
                    SendFloatMessage(9928, value);
                }
            }
        }

        public float BellGainDb
        {
            get { return m_bellGainRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_bellGainRQuantifier = value;
                    SendFloatMessage(9930, value);
                }
            }
        }

        public float BellQ
        {
            get { return m_bellQRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_bellQRQuantifier = value;
                    SendFloatMessage(9932, value);
                }
            }
        }

        public float DryTrimDb
        {
            get { return m_dryTrimRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_dryTrimRQuantifier = value;
                    SendFloatMessage(9934, value);
                }
            }
        }

        public float WetMixPercent
        {
            get { return m_wetMixRQuantifier; }
            set
            {
                lock (m_lock)
                {
                    m_wetMixRQuantifier = value;
                    SendFloatMessage(9936, value);
                }
            }
        }

        /// <summary>
        /// Asks the connection to confirm each stored value, one check per setting. &amp;= runs
        /// every check even after one fails, and the result is true only if all of them match.
        /// </summary>
        public override bool Check(Connection connection)
        {
            var result = CheckBool(
                connection,
                9903,
                "Blitzer used",
                m_used);

            result &= CheckBool(
                connection,
                9905,
                "Blitzer inState",
                m_inputState);

            result &= CheckUInt(
                connection,
                9907,
                "Blitzer inputRoute",
                m_inputRoute);

            result &= CheckUInt(
                connection,
                9909,
                "Blitzer readGroup",
                m_readGroup);

            result &= CheckUInt(
                connection,
                9911,
                "Blitzer writeGroup",
                m_writeGroup);

            // Compared as uint, matching how the ratio was sent.
            result &= CheckUInt(
                connection,
                9917,
                "Blitzer ratio",
                (uint)m_ratio);

            result &= CheckFloat(
                connection,
                9913,
                "Blitzer inputGain",
                m_inputGainRQuantifier);

            result &= CheckFloat(
                connection,
                9915,
                "Blitzer outputGain",
                m_outputGainRQuantifier);

            result &= CheckFloat(
                connection,
                9919,
                "Blitzer attack",
                m_attackRQuantifier);

            result &= CheckFloat(
                connection,
                9921,
                "Blitzer release",
                m_releaseRQuantifier);

            result &= CheckFloat(
                connection,
                9923,
                "Blitzer attackMod",
                m_attackModificationRQuantifier);

            result &= CheckFloat(
                connection,
                9925,
                "Blitzer saturation",
                m_saturationRQuantifier);

            result &= CheckFloat(
                connection,
                9927,
                "Blitzer hpfFreq",
                m_highPassFilterRQuantifier);

            result &= CheckFloat(
                connection,
                9929,
                "Blitzer bellFreq",
                m_bellFilterRQuantifier);

            result &= CheckFloat(
                connection,
                9931,
                "Blitzer bellGain",
                m_bellGainRQuantifier);

            result &= CheckFloat(
                connection,
                9933,
                "Blitzer bellQ",
                m_bellQRQuantifier);

            result &= CheckFloat(
                connection,
                9935,
                "Blitzer dryTrim",
                m_dryTrimRQuantifier);

            result &= CheckFloat(
                connection,
                9937,
                "Blitzer wetMix",
                m_wetMixRQuantifier);

            return result;
        }

        /// <summary>
        /// m_readGroup and m_writeGroup are set to Num by Init. Every field here is written only
        /// under m_lock, by Init or by its property setter.
        /// </summary>
        private bool m_inputState;
        private uint m_inputRoute;
        private uint m_readGroup;
        private uint m_writeGroup;
        private BlitzerNominalRatio m_ratio;
        private float m_inputGainRQuantifier;
        private float m_outputGainRQuantifier;
        private float m_attackRQuantifier;
        private float m_releaseRQuantifier;
        private float m_attackModificationRQuantifier;
        private float m_saturationRQuantifier;
        private float m_highPassFilterRQuantifier;
        private float m_bellFilterRQuantifier;
        private float m_bellGainRQuantifier;
        private float m_bellQRQuantifier;
        private float m_dryTrimRQuantifier;
        private float m_wetMixRQuantifier;
    }
}

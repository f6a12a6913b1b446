/*
 * Holds the settings of one numbered primary source expander block, which has an expander and a
 * ducker, and sends each change to the connections as a typed message. Each property setter stores
 * its value under m_lock and sends it with its own even message code. Check compares the stored
 * values with a connection using the next odd code, so setter code 10004 pairs with check code
 * 10005. ResendMessages packs the whole state into one message with code 10000. Routing maps input
 * 0 to the main route and any other input to the external key route, and each output index to a
 * slot offset by the block number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public sealed class PrimarySourceExpanderProcess : MeteredProcessBlock, IInOutProcess
    {
        /// <summary>
        /// The meter IDs are built from the block number alone before the base constructor runs.
        /// Init then only sets field defaults and sends nothing.
        /// </summary>
        public PrimarySourceExpanderProcess(ISendsToConnections connections, int blockNum) : base(connections, blockNum, CreateMeterIds(blockNum))
        {
            Init();
        }
        /// <summary>
        /// Each block owns this many consecutive meter numbers, so block 2 gets meters 8 to 11.
        /// </summary>
        private static int metersPerBlock = 4;

        public static int MaxExtKeyDelay => 8191;

        public override int NumInputs => 2;     // Main In, External Side-Chain In

        public override int NumOutputs => 3;    // DynOut, XpdrSideChainIn, DuckSideChainIn Levels

        /// <summary>
        /// Values run from 0 to 3, one for each meter a block owns.
        /// </summary>
        public enum MeterType
        {
            DuckerLevelLn = 0,
            DuckerGainLn = 1,
            ExpanderLevelLn = 2,
            ExpanderGain = 3,
        };

        public static int MainOutputIndex => 0;

        public static int ExpanderSidechainOutputIndex => 1;

        public static int DuckerSidechainOutputIndex => 2;

        /// <summary>
        /// Returns the enum's own value, so ExpanderLevelLn gives 2.
        /// </summary>
        public static int GetMeterIndex(MeterType type)
        {
            return (int)type;
        }

        private static List<MeterID> CreateMeterIds(int blockNum)
        {
            // Range starts at the block's first meter number and takes metersPerBlock of them, so
            // block 3 gives 12, 13, 14 and 15. Each is paired with the fixed first argument 49.
            return Enumerable.Range(metersPerBlock * blockNum, metersPerBlock).Select(CreateMeterId).ToList();

            // Local function declared after the return; C# allows this because a local function is
            // visible throughout its enclosing method.
            MeterID CreateMeterId(int meterNum) =>
                new MeterID(49, meterNum);
        }

        /// <summary>
        /// Resets every setting to its default without sending anything, so the remote side only
        /// sees these values after ResendMessages or a setter. m_used is not touched here.
        /// </summary>
        public override void Init()
        {
            m_inState = false;
            m_pseInputRoute = (uint)FixedRoutes.SILENCE;
            m_pseExtKeyInputRoute = (uint)FixedRoutes.SILENCE;
            m_pseThresholdDb = 0.0f;                            // threshold db
            m_pseTimeConst = PrimarySourceExpanderTimeConstant.Slow;  // time constants
            m_pseDetectMode = PrimarySourceExpanderDetectorMode.Rms;    // (0 RMS, 1 PEAK)
            m_pseDepthDb = 0.0f;                                // depth db
            m_pseLpfFreqHz = 20000.0f;
            m_pseHpfFreqHz = 20.0f;
            m_pseDuckOn = false;                        // ducker on
            m_pseDuckGainDb = 0.0f;                             // ducker amount
            m_pseUseExtKey = false;                     // external key
            m_pseExtKeyDelay = 0;                            // if ext ckey on - aux key delay
        }

        /// <summary>
        /// Holds m_lock while building, so no setter can change a field midway and leave a mix of
        /// old and new values in the snapshot. The order of the Add calls fixes the field layout of
        /// the message, and moving one call shifts every later field.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage tx = TxMessage.Allocate(10000, 128);
                // The block number goes first, so the message names the expander it describes.
                tx.AddUInt((uint)Num);
                tx.AddBool(m_used);
                tx.AddBool(m_inState);
                tx.AddBool(m_pseDuckOn);
                tx.AddBool(m_pseUseExtKey);
                tx.AddUInt(m_pseInputRoute);
                tx.AddUInt(m_pseExtKeyInputRoute);
                // Enums go out as their unsigned integer values.
                tx.AddUInt((uint)m_pseTimeConst);
                tx.AddUInt((uint)m_pseDetectMode);
                tx.AddUInt(m_pseExtKeyDelay);
                tx.AddFloat(m_pseThresholdDb);
                tx.AddFloat(m_pseDepthDb);
                tx.AddFloat(m_pseLpfFreqHz);
                tx.AddFloat(m_pseHpfFreqHz);
                tx.AddFloat(m_pseDuckGainDb);
                connectionsForResend.SendMessage(tx, false);
            }
        }

        /// <summary>
        /// Input 0 sets the main route and sends it with code 10006. Any other value, including an
        /// out-of-range one such as 5, is taken as the external key input and sent with 10008. A
        /// negative route wraps when cast to uint, so -1 is stored as 4294967295.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                if (input == 0)
                {
                    m_pseInputRoute = (uint)route;
                    SendUIntMessage(10006, m_pseInputRoute);
                }
                else
                {
                    m_pseExtKeyInputRoute = (uint)route;
                    SendUIntMessage(10008, m_pseExtKeyInputRoute);
                }
            }
        }

        /// <summary>
        /// Mirrors SetInputRoute: 0 reads the main route, every other input reads the key route,
        /// and the value is cast back to int.
        /// </summary>
        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return (int)(input == 0 ? m_pseInputRoute : m_pseExtKeyInputRoute);
            }
        }

        /// <summary>
        /// Each output kind has its own slot range, and the block number picks the slot within it.
        /// For example, block 3's expander sidechain output is PSE_XPDR_SC_START_SLOT + 3. An
        /// unknown output index returns SILENCE.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            if (output == MainOutputIndex)
            {
                return FixedRoutes.PSE_START_SLOT + Num;
            }
            else if (output == ExpanderSidechainOutputIndex)
            {
                return FixedRoutes.PSE_XPDR_SC_START_SLOT + Num;
            }
            else if (output == DuckerSidechainOutputIndex)
            {
                return FixedRoutes.PSE_DUCK_SC_START_SLOT + Num;
            }

            return FixedRoutes.SILENCE;
        }

        /// <summary>
        /// This getter and the ones below read the field without taking m_lock. Each setter stores
        /// and sends inside the lock, so two concurrent setters cannot send in the opposite order
        /// to their stores.
        /// </summary>
        public bool InState
        {
            get => m_inState;
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(10004, m_inState);
                }
            }
        }

        public float ThresholdDb
        {
            get => m_pseThresholdDb;
            set
            {
                lock (m_lock)
                {
                    m_pseThresholdDb = value;
                    SendFloatMessage(10010, m_pseThresholdDb);
                }
            }
        }

        public PrimarySourceExpanderTimeConstant TimeConst
        {
            get => m_pseTimeConst;
            set
            {
                lock (m_lock)
                {
                    m_pseTimeConst = value;
                    SendUIntMessage(10012, (uint)m_pseTimeConst);
                }
            }
        }

        public PrimarySourceExpanderDetectorMode DetectMode
        {
            get => m_pseDetectMode;
            set
            {
                lock (m_lock)
                {
                    m_pseDetectMode = value;
                    SendUIntMessage(10014, (uint)m_pseDetectMode);
                }
            }
        }

        public float DepthDb
        {
            get => m_pseDepthDb;
            set
            {
                lock (m_lock)
                {
                    m_pseDepthDb = value;
                    SendFloatMessage(10016, m_pseDepthDb);
                }
            }
        }

        public float LpfFreqHz
        {
            get => m_pseLpfFreqHz;
            set
            {
                lock (m_lock)
                {
                    m_pseLpfFreqHz = value;
                    SendFloatMessage(10018, m_pseLpfFreqHz);
                }
            }
        }

        public float HpfFreqHz
        {
            get => m_pseHpfFreqHz;
            set
            {
                lock (m_lock)
                {
                    m_pseHpfFreqHz = value;
                    SendFloatMessage(10020, m_pseHpfFreqHz);
                }
            }
        }

        public bool DuckOn
        {
            get => m_pseDuckOn;
            set
            {
                lock (m_lock)
                {
                    m_pseDuckOn = value;
                    SendBoolMessage(10022, m_pseDuckOn);
                }
            }
        }

        public float DuckGainDb
        {
            get => m_pseDuckGainDb;
            set
            {
                lock (m_lock)
                {
                    m_pseDuckGainDb = value;
                    SendFloatMessage(10024, m_pseDuckGainDb);
                }
            }
        }

        public bool UseExtKey
        {
            get => m_pseUseExtKey;
            set
            {
                lock (m_lock)
                {
                    m_pseUseExtKey = value;
                    SendBoolMessage(10026, m_pseUseExtKey);
                }
            }
        }

        public uint ExtKeyDelay
        {
            get => m_pseExtKeyDelay;
            set
            {
                lock (m_lock)
                {
                    m_pseExtKeyDelay = value;
                    SendUIntMessage(10028, m_pseExtKeyDelay);
                }
            }
        }

        /// <summary>
        /// Compares each field with the connection using the odd code one above the matching
        /// setter's code; m_used is included under 10003. The &amp;= form does not short-circuit,
        /// so all fourteen checks run even after a mismatch. The result is true only if every one
        /// passes.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool ok = CheckBool(connection, 10003, "PSE used", m_used);
            ok &= CheckBool(connection, 10005, "PSE inState", m_inState);
            ok &= CheckBool(connection, 10023, "PSE duckOn", m_pseDuckOn);
            ok &= CheckBool(connection, 10027, "PSE useExtKey", m_pseUseExtKey);
            ok &= CheckUInt(connection, 10007, "PSE inputRoute", m_pseInputRoute);
            ok &= CheckUInt(connection, 10009, "PSE extKeyInputRoute", m_pseExtKeyInputRoute);
            ok &= CheckUInt(connection, 10013, "PSE timeConst", (uint)m_pseTimeConst);
            ok &= CheckUInt(connection, 10015, "PSE detectMode", (uint)m_pseDetectMode);
            ok &= CheckUInt(connection, 10029, "PSE extKeyDelay", m_pseExtKeyDelay);
            ok &= CheckFloat(connection, 10011, "PSE thresholdDb", m_pseThresholdDb);
            ok &= CheckFloat(connection, 10017, "PSE depthDb", m_pseDepthDb);
            ok &= CheckFloat(connection, 10019, "PSE lpfFreqHz", m_pseLpfFreqHz);
            ok &= CheckFloat(connection, 10021, "PSE hpfFreqHz", m_pseHpfFreqHz);
            ok &= CheckFloat(connection, 10025, "PSE duckGainDb", m_pseDuckGainDb);

            return ok;
        }

        /// <summary>
        /// Setters, ResendMessages and Check all share these fields. Setters write them under
        /// m_lock, and Init writes them without it.
        /// </summary>
        bool m_inState;
        uint m_pseInputRoute;                   // main cfg
        uint m_pseExtKeyInputRoute;             // main cfg

        float m_pseThresholdDb;                 // threshold db
        PrimarySourceExpanderTimeConstant m_pseTimeConst;   // time constants
        PrimarySourceExpanderDetectorMode m_pseDetectMode;    // (0 RMS, 1 PEAK)
        float m_pseDepthDb;                     // depth db
        float m_pseLpfFreqHz;
        float m_pseHpfFreqHz;

        bool m_pseDuckOn;                       // ducker on
        float m_pseDuckGainDb;                  // ducker amount

        bool m_pseUseExtKey;                    // external key
        uint m_pseExtKeyDelay;                  // if ext ckey on - aux key delay
    };
}

/*
 * Holds the host copy of a two-input BBC PPM block and mirrors its settings to the connections.
 * Each input leg has its own route, sent with the leg index at base+2 and checked at base+3. Two
 * further settings, m_M3 and m_S20, go out at base+4 and base+6. The block registers one meter id
 * per BbcPpmMeteredValue and owns two consecutive output slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.AudioEngineLib
{
    public sealed class BbcPpmProcess : MeteredProcessBlock, IInOutProcess
    {
        /// <summary>
        /// One meter view per member. The number of names fixes MeterViewCount, so adding a member
        /// shifts every block's meter ids.
        /// </summary>
        public enum BbcPpmMeteredValue
        {
            Left = 0,
            Right = 1,
            Mid = 2,
            Side = 3
        }

        public const int NumLegs = 2;

        /// <summary>
        /// The block's codes run from this base to base + 7, the get of the used flag at base + 1.
        /// The DSP command tables beside this file (e.g. src/AudioEngine/StoreSerializer.cs) hold
        /// one run of exactly that shape, 9400 to 9407, just below the signal detector's 9500 run,
        /// as the BBC PPM's output slots lie just below the signal detector's.
        /// </summary>
        private const int cmdBbcPpmBase = 9400;

        /// <summary>
        /// One route per leg, indexed by input number 0 or 1.
        /// </summary>
        private readonly int[] m_inputRoute = new int[NumLegs];
        private double m_M3;
        private bool m_S20;

        public BbcPpmProcess(ISendsToConnections connections, int num)
            : base(connections, num, CreateMeterIds(num))
        {
            Init();
        }

        /// <summary>
        /// Static initialisation finishes before any instance is built, so this count is ready when
        /// the constructor's base call runs CreateMeterIds.
        /// </summary>
        private static readonly int MeterViewCount = Enum.GetNames(typeof(BbcPpmMeteredValue)).Length;

        public override int NumInputs
        {
            get { return 2; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Gives each block a run of MeterViewCount consecutive ids, all created with first
        /// argument 44. With four views, block 2 gets ids 8 to 11.
        /// </summary>
        private static List<MeterID> CreateMeterIds(int blockNum)
        {
            return Enumerable
                .Range(blockNum * MeterViewCount, MeterViewCount)
                .Select(k => new MeterID(44, k)).ToList();
        }

        public override void Init()
        {
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
            m_M3 = 1.0;
            m_S20 = false;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage txMessage;
                txMessage = TxMessage.Allocate(cmdBbcPpmBase, TxMessage.NormalMessageSize);
                txMessage.AddUInt((uint)Num);
                txMessage.AddBool(m_used);
                txMessage.AddUInt((uint)m_inputRoute[0]);
                txMessage.AddUInt((uint)m_inputRoute[1]);
                txMessage.AddDouble(m_M3);
                txMessage.AddBool(m_S20);
                connectionsForResend.SendMessage(txMessage, false);
            }
        }

        /// <summary>
        /// The route is stored before the send, so an input outside 0..1 throws from the array and
        /// nothing is sent.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute[input] = route;
                SendIntIntMessage(cmdBbcPpmBase + 2, input, m_inputRoute[input]);
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return m_inputRoute[input];
            }
        }

        /// <summary>
        /// Each block owns two slots, so block 3 gets BBC_PPM_START_SLOT+6 for output 0 and +7 for
        /// output 1.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.BBC_PPM_START_SLOT + NumOutputs * Num + output;
        }

        public void SetM3(double value)
        {
            lock (m_lock)
            {
                m_M3 = value;
                SendDoubleMessage(cmdBbcPpmBase + 4, m_M3);
            }
        }

        public void SetS20(bool value)
        {
            lock (m_lock)
            {
                m_S20 = value;
                SendBoolMessage(cmdBbcPpmBase + 6, m_S20);
            }
        }

        /// <summary>
        /// Always reads true and ignores assignment; no in-state is stored, resent or checked.
        /// </summary>
        public bool InState
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Chained with &amp;&amp;, so checking stops at the first mismatch and later settings are
        /// not queried. The two route checks pass the leg index with the get code base+3.
        /// </summary>
        public override bool Check(Connection connection)
        {
            return CheckSIntIntInt(connection, cmdBbcPpmBase + 3, "Bbc Ppm inputRouteL", 0, 0, m_inputRoute[0])
                && CheckSIntIntInt(connection, cmdBbcPpmBase + 3, "Bbc Ppm inputRouteR", 1, 1, m_inputRoute[1])
                && CheckBool(connection, cmdBbcPpmBase + 1, "Bbc Ppm used", m_used)
                && CheckDouble(connection, cmdBbcPpmBase + 5, "Bbc Ppm M3", m_M3)
                && CheckBool(connection, cmdBbcPpmBase + 7, "Bbc Ppm S20", m_S20);
        }
    }
}

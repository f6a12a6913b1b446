/*
 * Keeps the settings of one stereo chorus block, including three per-band LFO values, and mirrors
 * them to the processor. Setters store a value and send it under m_lock, and SetLfoDelta and
 * SetLfoDepth do the same for one band after checking its index. ResendMessages packs everything
 * into one message, and Check confirms each value in turn. The two input routes are kept in
 * m_inputRoute entries 0 and 1, the left and right inputs.
 */
using System;

namespace PRIRORA.AudioEngineLib
{
    public sealed class ChorusBandSplitProcess : StereoProcessBlock, IInOutProcess
    {
        /// <summary>
        /// Length of the per-band LFO arrays and the upper bound that the index checks use.
        /// ResendMessages and Check are written out for exactly three bands, so changing this also
        /// means changing both of them.
        /// </summary>
        private const int NumBands = 3;
        
        public ChorusBandSplitProcess(
            ISendsToConnections connections,
            int chorusBandSplitNum)
            : base(
                connections,
                chorusBandSplitNum,
                2306,
                FixedRoutes.CHORUS_BANDSPLIT_START_SLOT)
        {
            Init();
        }

        /// <summary>
        /// Allocates fresh, zeroed LFO arrays on every call, so a reset clears all bands at once.
        /// Both inputs go back to silence and the mix values back to zero.
        /// </summary>
        public override void Init()
        {
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
            m_inputState = false;
            m_mix = 0.0;
            m_lfoDelta = new double[NumBands];
            m_lfoDepth = new double[NumBands];
            m_bandMix = 0.0;
        }

        /// <summary>
        /// LFO deltas go out as floats, while depths and mixes go out as doubles. Check narrows the
        /// deltas the same way, so a value that was sent and then checked compares equal.
        /// </summary>
        public override void ResendMessages(
            ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(2300, 128);

                msg.AddInt(Num);
                msg.AddBool(m_used);
                msg.AddBool(m_inputState);
                // Left route, then right route, matching the input indices used in Check.
                msg.AddInt(m_inputRoute[0]);
                msg.AddInt(m_inputRoute[1]);
                msg.AddDouble(m_mix);

                msg.AddFloat((float) m_lfoDelta[0]);
                msg.AddFloat((float) m_lfoDelta[1]);
                msg.AddFloat((float) m_lfoDelta[2]);

                msg.AddDouble(m_lfoDepth[0]);
                msg.AddDouble(m_lfoDepth[1]);
                msg.AddDouble(m_lfoDepth[2]);

                msg.AddDouble(m_bandMix);

                connectionsForResend.SendMessage(msg, false);
            }
        }

        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inputState = value;
                    SendBoolMessage(2304, m_inputState);
                }
            }
        }

        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    m_mix = value;
                    SendDoubleMessage(2308, m_mix);
                }
            }
        }

        public double BandMix
        {
            set
            {
                lock (m_lock)
                {
                    m_bandMix = value;
                    SendDoubleMessage(2314, m_bandMix);
                }
            }
        }

        /// <summary>
        /// An index outside 0 to 2 is reported on the console and dropped without storing or
        /// sending anything. A valid index updates only that band and sends the index together with
        /// the narrowed value.
        /// </summary>
        public void SetLfoDelta(int index, double lfoDelta)
        {
            lock (m_lock)
            {
                if (index < 0 || index >= NumBands)
                {
                    Console.WriteLine("ChorusBandSplitProcess.SetLfoDelta(): ERROR: Invalid index");
                    return;
                }

                m_lfoDelta[index] = lfoDelta;
                SendIntFloatMessage(
                    2310,
                    index,
                    (float) m_lfoDelta[index]);
            }
        }

        /// <summary>
        /// Same index check as SetLfoDelta, but the depth is sent at full double precision.
        /// </summary>
        public void SetLfoDepth(int index, double lfoDepth)
        {
            lock (m_lock)
            {
                if (index < 0 || index >= NumBands)
                {
                    Console.WriteLine("ChorusBandSplitProcess.SetLfoDepth(): ERROR: Invalid index");
                    return;
                }

                m_lfoDepth[index] = lfoDepth;
                SendIntDoubleMessage(
                    2312,
                    index,
                    m_lfoDepth[index]);
            }
        }

        /// <summary>
        /// Uses &amp;&amp; rather than &amp;=, so checking stops at the first mismatch and later
        /// values are not queried. Both routes use the same check id and are told apart by channel
        /// index.
        /// </summary>
        public override bool Check(Connection connection)
        {
            var result = CheckSIntIntInt(
                connection,
                2307,
                "band split chorus inputL",
                0,
                0,
                m_inputRoute[0]);

            result = result && CheckSIntIntInt(
                connection,
                2307,
                "band split chorus inputR",
                1,
                1,
                m_inputRoute[1]);

            result = result && CheckBool(
                connection,
                2303,
                "band split chorus used",
                m_used);

            result = result && CheckBool(
                connection,
                2305,
                "band split chorus inState",
                m_inputState);

            result = result && CheckDouble(
                connection,
                2309,
                "band split chorus mix",
                m_mix);

            // One check per band, with the band index passed in and the delta narrowed to float as
            // it was sent.
            result = result && CheckSIntIntFloat(
                connection,
                2311,
                "band split chorus LFO delta [0]",
                0,
                0,
                (float)m_lfoDelta[0]);

            result = result && CheckSIntIntFloat(
                connection,
                2311,
                "band split chorus LFO delta [1]",
                1,
                1,
                (float)m_lfoDelta[1]);

            result = result && CheckSIntIntFloat(
                connection,
                2311,
                "band split chorus LFO delta [2]",
                2,
                2,
                (float)m_lfoDelta[2]);

            result = result && CheckSIntIntDouble(
                connection,
                2313,
                "band split chorus LFO depth [0]",
                0,
                0,
                m_lfoDepth[0]);

            result = result && CheckSIntIntDouble(
                connection,
                2313,
                "band split chorus LFO depth [1]",
                1,
                1,
                m_lfoDepth[1]);

            result = result && CheckSIntIntDouble(
                connection,
                2313,
                "band split chorus LFO depth [2]",
                2,
                2,
                m_lfoDepth[2]);

            result = result && CheckDouble(
                connection,
                2315,
                "band split chorus band mix",
                m_bandMix);

            return result;
        }

        /// <summary>
        /// m_lfoDelta and m_lfoDepth are only ever replaced in Init, never resized, so their length
        /// is always NumBands.
        /// </summary>
        private bool m_inputState;
        private double m_mix;
        private double[] m_lfoDelta;
        private double[] m_lfoDepth;
        private double m_bandMix;
    }
}

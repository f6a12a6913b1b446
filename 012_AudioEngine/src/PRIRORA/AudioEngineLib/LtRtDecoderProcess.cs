using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// A Lt/Rt decoder.
    /// </summary>
    public sealed class LtRtDecoderProcess : MeteredProcessBlock, IInOutProcess
    {
        /// <summary>
        /// Number of legs on the process
        /// </summary>
        public const int NumLegs = 6;

        private bool m_inState;
        private readonly int[] m_inputRoute = new int[NumLegs];
        private readonly float[] m_speakerPositionDegs = new float[NumLegs];
        private readonly bool[] m_speakerEnabled = new bool[NumLegs];


        private static List<MeterID> CreateMeterIDs(int nameToken)
        {
            // Six meter ids per block. For example, block 1 gets ids 6 to 11.
            return Enumerable.Range(NumLegs * nameToken, NumLegs)
                .Select(p => new MeterID(51, p))
                .ToList();
        }

        public LtRtDecoderProcess(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum, CreateMeterIDs(blockNum))
        {
            Init();
        }


        public override int NumOutputs => NumLegs;
        public override int NumInputs => NumLegs;

        public override void Init()
        {
            m_inState = false;
            for (int i = 0; i < NumLegs; i++)
            {
                m_inputRoute[i] = FixedRoutes.SILENCE;
                m_speakerPositionDegs[i] = 0.0f;
                m_speakerEnabled[i] = false;
            }
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                var msg = TxMessage.Allocate(10200, 128);
                msg.AddUInt((uint)Num);
                msg.AddBool(m_used);
                // The decoder's in state comes before the route, position and enabled arrays.
                msg.AddBool(m_inState);
                msg.AddIntArray(m_inputRoute);
                msg.AddFloatArray(m_speakerPositionDegs);
                msg.AddBoolArray(m_speakerEnabled);
                connectionsForResend.SendMessage(msg, false);
            }
        }


        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return m_inputRoute[input];
            }
        }

        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute[input] = route;
                SendIntIntMessage(10206, input, route);
            }
        }

        public override int GetOutputSlot(int output)
        {
            // send it straight to output
            return FixedRoutes.LT_RT_DECODER_START_SLOT + Num * NumOutputs + output;
        }

        public bool InState { get { return m_inState; } set { lock (m_lock) { m_inState = value; SendBoolMessage(10204, value); } } }

        /// <summary>
        /// Set a speaker position. Defines the amplitude panning between speakers.
        /// </summary>
        /// <param name="output"> Speaker index </param>
        /// <param name="posDegs"> Speaker position in degrees away from Centre </param>
        public void SetSpeakerPositionDegs(int output, float posDegs) { lock (m_lock) { m_speakerPositionDegs[output] = posDegs; SendIntFloatMessage(10208, output, posDegs); } }

        /// <summary>
        /// Allows inspection of a speaker position
        /// </summary>
        /// <param name="output"> The output index </param>
        /// <returns> The current speaker position </returns>
        public float GetSpeakerPositionDegs(int output) { return m_speakerPositionDegs[output]; }

        /// <summary>
        /// Enables/disables each speaker to configure the decoder to a different speaker arrangement.
        /// </summary>
        /// <param name="output"> The output index </param>
        /// <param name="enabled"> Whether the speaker is enabled or not </param>
        public void SetSpeakerEnabled(int output, bool enabled) { lock (m_lock) { m_speakerEnabled[output] = enabled; SendIntBoolMessage(10210, output, enabled); } }

        /// <summary>
        /// Allows inspection of whether or not a speaker is enabled.
        /// </summary>
        /// <param name="output"> The output index </param>
        /// <returns> Whether the speaker is enabled </returns>
        public bool GetSpeakerEnabled(int output) { return m_speakerEnabled[output]; }

        /// <summary>
        /// Sanity check to verify that the checksum values
        /// in this class match the values in the engine.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool result = CheckBool(connection, 10203, "Lt Rt Decoder used", m_used);
            // The check is written first so it runs even after an earlier failure.
            result = CheckBool(connection, 10205, "Lt Rt Decoder inState", m_inState) && result;
            for (int i = 0; i < NumInputs; ++i)
            {
                result = CheckSIntIntInt(connection, 10207, "Lt Rt Decoder inputRoute " + i, i, i, m_inputRoute[i]) && result;
                result = CheckSIntIntFloat(connection, 10209, "Lt Rt Decoder speakerPos " + i, i, i, m_speakerPositionDegs[i]) && result;
                result = CheckSIntIntBool(connection, 10211, "Lt Rt Decoder speakerEnabled " + i, i, i, m_speakerEnabled[i]) && result;
            }
            return result;
        }
    }
}

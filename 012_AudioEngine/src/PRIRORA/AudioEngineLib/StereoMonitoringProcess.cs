/*
 * Stereo variant of the format monitoring block. The base holds the monitoring settings and their
 * set codes. This class adds two input routes, a full-state resend under 6700, and a Check that
 * reads each value back and stops at the first mismatch.
 */
namespace PRIRORA.AudioEngineLib
{
    public sealed class StereoMonitoringProcess : FormatMonitoringProcess
    {
        /// <summary>
        /// Field initializers run before the base constructor, so the array exists even if the base
        /// calls Init during construction.
        /// </summary>
        readonly int[] m_inputRoute = new int[2];
        
        public StereoMonitoringProcess(ISendsToConnections connections, int num) :
            base(connections, num, 6704, 6708, 6710, 6712, 6714, 6716)
        {
            Init();
        }

        public override void Init()
        {
            // Base defaults are restored first, then both routes are set to silence.
            base.Init();

            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage msgOut = TxMessage.Allocate(6700, 128);
                msgOut.AddUInt((uint)Num);
                msgOut.AddBool(m_used);
                msgOut.AddBool(InState);
                msgOut.AddUInt((uint)m_inputRoute[0]);
                msgOut.AddUInt((uint)m_inputRoute[1]);
                msgOut.AddBool(InvertLeft);
                msgOut.AddBool(MonoState);
                msgOut.AddUInt((uint)MonoFrom);
                msgOut.AddUInt((uint)MonoTo);
                msgOut.AddBool(LeftRightReverse);
                connectionsForResend.SendMessage(msgOut, false);
            }
        }

        public override int NumOutputs => 2;
        public override int NumInputs => 2;

        /// <summary>
        /// input must be 0 or 1; the 6706 message carries both the index and the route.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute[input] = route;
                SendIntIntMessage(6706, input, m_inputRoute[input]);
            }
        }

        public override int GetInputRoute(int input)
        {
            int retVal;
            lock (m_lock)
            {
                retVal = m_inputRoute[input];
            }
            return retVal;
        }

        /// <summary>
        /// Each block takes two consecutive slots. For example, block 3 with output 1 gives
        /// STEREO_MONITOR_START_SLOT + 2 * 3 + 1, which is the start slot + 7.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.STEREO_MONITOR_START_SLOT + NumOutputs * Num + output;
        }

        public override bool Check(Connection connection)
        {
            bool retVal = true;
            retVal = retVal && CheckBool(connection, 6703, "Stereo Monitor used", m_used);
            retVal = retVal && CheckBool(connection, 6705, "Stereo Monitor inState", InState);
            retVal = retVal && CheckSIntIntInt(connection, 6707, "Stereo Monitor inputL", 0, 0,
							m_inputRoute[0]);
            retVal = retVal && CheckSIntIntInt(connection, 6707, "Stereo Monitor inputR", 1, 1,
							m_inputRoute[1]);
            retVal = retVal && CheckBool(connection, 6709, "Stereo Monitor invertLeft", InvertLeft);
            retVal = retVal && CheckBool(connection, 6711, "Stereo Monitor monoState", MonoState);
            retVal = retVal && CheckUInt(connection, 6713, "Stereo Monitor monoFrom", (uint)MonoFrom);
            retVal = retVal && CheckUInt(connection, 6715, "Stereo Monitor monoTo", (uint)MonoTo);
            retVal = retVal && CheckBool(connection, 6717, "Stereo Monitor leftRightReverse", LeftRightReverse);
            return retVal;
        }
    }
}

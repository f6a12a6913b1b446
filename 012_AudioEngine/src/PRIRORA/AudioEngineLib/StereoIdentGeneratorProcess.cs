/*
 * Holds one stereo ident generator's settings and mirrors each change to the connected processor
 * under m_lock. Setters send even codes from 7904 to 7914, ResendMessages sends everything under
 * 7900, and Check reads values back with odd codes. Check runs every comparison even after a
 * mismatch.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public class StereoIdentGeneratorProcess : StereoProcessBlock, IInOutProcess
    {
		/// <summary>
		/// These values are stored as ints in m_dspLeg; NoLeg (-1) is the Init default for both
		/// entries.
		/// </summary>
		public enum DspLeg
		{
			NoLeg   = -1,
			Left	=  0,
			Right	=  1
		}

		bool m_inState;
		StereoIdentType m_identType;
		float m_gain;
		bool m_generate;

		/// <summary>
		/// One entry per format component, at index 0 and 1.
		/// </summary>
		int[] m_dspLeg = new int[2];

        /// <summary>
        /// 7906 and the start slot go to the base; Check reads the input routes back with 7907.
        /// </summary>
        public StereoIdentGeneratorProcess(ISendsToConnections connections, int blockNum) :
            base(connections, blockNum, 7906, FixedRoutes.STEREO_IDENT_GENERATOR_START_SLOT)
        { Init(); }

        public sealed override void Init() // initialize to defaults
        {
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
            m_inState = false;
            m_gain = 0;
            m_generate = false;
			// 0 is the default value of the enum.
			m_identType = 0;
			m_dspLeg[0] = -1;
			m_dspLeg[1] = -1;
		}

        public override void ResendMessages(ISendsToConnections connectionsForResend)  //  send msgs to 
        {
			 lock (m_lock)
            {
                TxMessage msgOut = TxMessage.Allocate(7900, 128);
                // The number and the routes go out as unsigned values. The DSP legs go out as
                // signed ints, so -1 is sent as -1.
                msgOut.AddUInt((uint)Num);
                msgOut.AddBool(m_used);
                msgOut.AddBool(m_inState);
                msgOut.AddUInt((uint)m_inputRoute[0]);
                msgOut.AddUInt((uint)m_inputRoute[1]);
                msgOut.AddInt((int)m_identType);
                msgOut.AddFloat(m_gain);
                msgOut.AddBool(m_generate);
                msgOut.AddInt(m_dspLeg[0]);
                msgOut.AddInt(m_dspLeg[1]);
                connectionsForResend.SendMessage(msgOut, false);
            }
        }

        public bool InState
        {
            get { return m_inState; }
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(7904,m_inState);
                }
            }
        }

		public StereoIdentType IdentType
        {
			get { return m_identType; }
			set
            {
                lock (m_lock)
                {
					m_identType = value;
					SendIntMessage(7908, (int)m_identType);
                }
            }
        }

        public float Gain
        {
            get { return m_gain; }
            set
            {
                lock (m_lock)
                {
                    m_gain = value;
                    SendFloatMessage(7910, m_gain);
                }
            }
        }

        public bool Generate
        {
            get { return m_generate; }
            set
            {
                lock (m_lock)
                {
                    m_generate = value;
                    SendBoolMessage(7912, m_generate);
                }
            }
        }

        /// <summary>
        /// Only the first two elements are read, so the array needs at least two entries or
        /// indexing throws. Both entries are sent together in one 7914 message.
        /// </summary>
        public void SetFormatComponentToDspLeg(DspLeg[] formatComponentToDspLeg)
        {
			lock (m_lock)
            {
                m_dspLeg[0] = (int)(formatComponentToDspLeg[0]);
                m_dspLeg[1] = (int)(formatComponentToDspLeg[1]);
                SendIntArrayMessage(7914,m_dspLeg);
            }
        }

        /// <summary>
        /// Each check is evaluated before &amp;&amp; retVal, so a failure does not stop later
        /// comparisons. The DSP legs are not compared.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool retVal = true;
            retVal = CheckBool(connection, 7903, "Stereo Ident Gen used", m_used) && retVal;
            retVal = CheckBool(connection, 7905, "Stereo Ident Gen inState", m_inState) && retVal;
            retVal = CheckSIntIntInt(connection, 7907, "Stereo Ident Gen inputRoute[0] ", 0, 0, m_inputRoute[0]) && retVal;
            retVal = CheckSIntIntInt(connection, 7907, "Stereo Ident Gen inputRoute[1] ", 1, 1, m_inputRoute[1]) && retVal;
            retVal = CheckInt(connection, 7909, "Stereo Ident Gen identType", (int)m_identType) && retVal;
            retVal = CheckFloat(connection, 7911, "Stereo Ident Gen gain", m_gain) && retVal;
            retVal = CheckBool(connection, 7913, "Stereo Ident Gen generate", m_generate) && retVal;
            return retVal;
        }
    }
}

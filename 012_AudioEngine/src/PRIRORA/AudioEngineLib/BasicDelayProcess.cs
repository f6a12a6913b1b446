/*
 * Shared base for delay blocks that differ only in their message codes, label and output start
 * slot. The constructor hands the set codes and output start slot to DelayProcess and keeps the
 * init and get codes for its own ResendMessages and Check. Init, ResendMessages and Check are
 * sealed, so every subclass shares this state layout and message format.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Implementation-independent delay process base. Contains methods 
    /// and members common to the various delay processes.
    /// </summary>
    public abstract class BasicDelayProcess : DelayProcess
    {
        /// <summary>
        /// Prefix for the labels that Check passes with each comparison, such as the id followed by
        /// " inState".
        /// </summary>
        private readonly string m_idString;
        /// <summary>
        /// Code for the full-state message sent by ResendMessages; the get codes below are used
        /// only by Check.
        /// </summary>
        private readonly int m_initMsgCode;
        private readonly int m_getUsedMsgCode;
        private readonly int m_getInputRouteMsgCode;
        private readonly int m_getInStateMsgCode;
        private readonly int m_getDelaySamplesMsgCode;

        protected BasicDelayProcess(ISendsToConnections connections, int num, string idString,
            int initMsgCode, int getUsedMsgCode, int setInputRouteMsgCode, int getInputRouteMsgCode,
            int setInStateMsgCode, int getInStateMsgCode, int setDelaySamplesMsgCode,
            int getDelaySamplesMsgCode, int outputStartSlot)
            : base(connections, num,
                   setInputRouteMsgCode, setInStateMsgCode, setDelaySamplesMsgCode, outputStartSlot)
        {
            m_idString = idString;
            m_initMsgCode = initMsgCode;
            m_getUsedMsgCode = getUsedMsgCode;
            m_getInputRouteMsgCode = getInputRouteMsgCode;
            m_getInStateMsgCode = getInStateMsgCode;
            m_getDelaySamplesMsgCode = getDelaySamplesMsgCode;
            // Runs after the base constructor and after the code fields are set. It resets the
            // block to input off, the silence route and zero delay, without sending anything.
            Init();
        }


        public sealed override void Init()
        {
            m_inState = false;
            m_inputRoute = FixedRoutes.SILENCE;
            m_delaySamples = 0;
        }

        public sealed override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The payload order is block number, used, inState, route, then delay samples.
                // Here inState comes before the route, and reordering these lines changes the
                // message.
                TxMessage txMessage = TxMessage.Allocate(m_initMsgCode, TxMessage.NormalMessageSize);
                txMessage.AddUInt((uint)Num);
                txMessage.AddBool(m_used);
                txMessage.AddBool(m_inState);
                txMessage.AddUInt((uint)m_inputRoute);
                txMessage.AddUInt(m_delaySamples);
                connectionsForResend.SendMessage(txMessage, false);
            }
        }

	    /// <summary>
	    /// All four comparisons run because of &amp;=, so each mismatch is checked even after an
	    /// earlier one. The result is true only when all four match.
	    /// </summary>
	    public sealed override bool Check(Connection connection)
	    {
	        bool retval;
		    retval = CheckBool(connection, m_getUsedMsgCode,
			    m_idString + " used", m_used);
		    retval &= CheckBool(connection, m_getInStateMsgCode,
			    m_idString + " inState", m_inState);
		    retval &= CheckUInt(connection, m_getInputRouteMsgCode,
			    m_idString + " inputRoute", (uint) m_inputRoute);
		    retval &= CheckUInt(connection, m_getDelaySamplesMsgCode,
			    m_idString + " delaySamples", (uint) m_delaySamples);
		    return retval;
	    }
    }

}

/*
 * Adds an output gain to the crossfading EQ base, so the total gain sent and checked is the base
 * combined value multiplied by it. Setting OutputGain stores the value and sends the full
 * coefficient message, as CombinedCoeffsE does.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public abstract class CrossfadingEqWithGainFxProcess : CrossfadingEqFxProcess
    {
        private double m_gain;

        protected CrossfadingEqWithGainFxProcess(ISendsToConnections connections, int eqNum, int numBiquads,
                                                 int outputStartSlot, int initMsgCode, int getUsedMsgCode,
                                                 int getInStateMsgCode, int setInStateMsgCode,
                                                 int getInputRouteMsgCode, int setInputRouteMsgCode,
                                                 int getCoeffsMsgCode, int setCoeffsMsgCode, string typeId)
          : base(connections, eqNum, numBiquads, outputStartSlot, initMsgCode, getUsedMsgCode, getInStateMsgCode, setInStateMsgCode, getInputRouteMsgCode, setInputRouteMsgCode, getCoeffsMsgCode, setCoeffsMsgCode, typeId)
        {
        }

        public override void Init()
        {
            m_gain = 1.0;
            base.Init();
        }

        public double OutputGain
        {
            set
            {
                lock (m_lock)
                {
                    m_gain = value;
                    SendCoeffsMessage();
                }
            }
        }

        protected override double GetTotalOutputGain()
        {
            // After Init the total is 1.0 × 1.0 = 1.0; with E at 0.5 and OutputGain at 2.0, both
            // SendCoeffsMessage and CheckCoeffs use 1.0.
            return base.GetTotalOutputGain() * m_gain;
        }
    }
}

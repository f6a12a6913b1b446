/*
 * Abstract base for a phase scope block whose input count is set by the derived class; NumInputs
 * and NumOutputs both return that count. The constructor only stores the message codes. Each
 * setter writes its field and sends the matching code while holding m_lock. The two reset methods
 * send a true flag and store nothing. Output slots are laid out in consecutive blocks of
 * NumOutputs per instance, starting at startSlot.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
	public abstract class PhaseScopeProcess : MeteredProcessBlock, IGraphableProcessBlock, IInOutProcess, ISampleRateAwareProcess
	{
		public const double INIT_SAMPLE_RATE = 99999.0;

		/// <summary>
		/// SigPeakMeterIDs returns this same list, not a copy, so later changes made by a derived
		/// class show through it.
		/// </summary>
		protected List<SignalAndPeakMeterIDs> m_sigPeakMeterIDs;
		public IReadOnlyList<SignalAndPeakMeterIDs> SigPeakMeterIDs { get { return m_sigPeakMeterIDs; } }

		/// <summary>
		/// Pairs a signal meter with its peak-hold meter.
		/// </summary>
		public struct SignalAndPeakMeterIDs
		{
			public MeterID SignalMeterID;
			public MeterID PeakHoldMeterID;
		}

        protected PhaseScopeProcess(ISendsToConnections connections, int scopeNum, List<MeterID> meterIdList, int numInputs,
            int startSlot, int setInputRouteMsgCode, int setInStateMsgCode, int setSampleRateMsgCode, int setMeterTypeMsgCode,
			int setPeakHoldTimeMsgCode, int peakHoldResetMsgCode, int setLeqIntegrationTimeMsgCode, int leqResetMsgCode, int setPhaseInvertMsgCode) 
			: base(connections, scopeNum, meterIdList)
		{
            this.numInputs = numInputs;
            this.startSlot = startSlot;
            this.setInputRouteMsgCode = setInputRouteMsgCode;
            this.setInStateMsgCode = setInStateMsgCode;
            this.setSampleRateMsgCode = setSampleRateMsgCode;
            this.setMeterTypeMsgCode = setMeterTypeMsgCode;
            this.setPeakHoldTimeMsgCode = setPeakHoldTimeMsgCode;
            this.peakHoldResetMsgCode = peakHoldResetMsgCode;
            this.setLeqIntegrationTimeMsgCode = setLeqIntegrationTimeMsgCode;
            this.leqResetMsgCode = leqResetMsgCode;
            this.setPhaseInvertMsgCode = setPhaseInvertMsgCode;
		}

        private readonly int numInputs;
        public override int NumInputs { get { return numInputs; } }
        /// <summary>
        /// Equals NumInputs, so each input has one output slot.
        /// </summary>
        public override int NumOutputs { get { return numInputs; } }

        protected List<MeterGraphID> m_meterGraphIDs;

        private readonly int startSlot;

        private readonly int setInputRouteMsgCode;
        /// <summary>
        /// Indexes m_inputRoute without a range check, so an input outside the array throws. The
        /// message carries the input index and the new route.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_inputRoute[input] = route;
                SendIntIntMessage(this.setInputRouteMsgCode, input, m_inputRoute[input]);
            }
        }
        public override int GetInputRoute(int input)
        {
            // Reads under the lock, so it never sees a route in the middle of SetInputRoute's
            // store and send.
            int inputRoute;
            lock (m_lock)
            {
                inputRoute = m_inputRoute[input];
            }
            return inputRoute;
        }
        /// <summary>
        /// Each instance owns NumOutputs consecutive slots. For example, with startSlot 100, two
        /// outputs and Num 3, output 1 maps to 100 + 2*3 + 1 = 107.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return this.startSlot + NumOutputs * Num + output;
        }

        protected int[] m_inputRoute;
        protected bool m_inState;
        protected double m_sampleRate;
        protected uint m_meterType;

        protected float m_peakHoldTime;
        protected float m_leqTime;
        protected bool[] m_phaseInvert;
        protected float m_zoom;

        private readonly int setInStateMsgCode;
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    m_inState = value;
                    SendBoolMessage(this.setInStateMsgCode, m_inState);
                }
            }
        }

        private readonly int setSampleRateMsgCode;
        /// <summary>
        /// Implemented explicitly, so it can be set only through an ISampleRateAwareProcess
        /// reference.
        /// </summary>
        double ISampleRateAwareProcess.SampleRate
        {
            set
            {
                lock (m_lock)
                {
                    m_sampleRate = value;
                    SendDoubleMessage(this.setSampleRateMsgCode, m_sampleRate);
                }
            }
        }
        public IReadOnlyList<MeterGraphID> MeterGraphIDList { get { return m_meterGraphIDs; } }

        private readonly int setMeterTypeMsgCode;
        public uint MeterType
        {
            set
            {
                lock (m_lock)
                {
                    m_meterType = value;
                    SendUIntMessage(this.setMeterTypeMsgCode, m_meterType);
                }
            }
        }

        private readonly int setPeakHoldTimeMsgCode;
        public float PeakHoldTime
        {
            set
            {
                lock (m_lock)
                {
                    m_peakHoldTime = value;
                    SendFloatMessage(this.setPeakHoldTimeMsgCode, m_peakHoldTime);
                }
            }
        }

        private readonly int setLeqIntegrationTimeMsgCode;
        public float LeqIntegrationTime
        {
            set
            {
                lock (m_lock)
                {
                    m_leqTime = value;
                    SendFloatMessage(this.setLeqIntegrationTimeMsgCode, m_leqTime);
                }
            }
        }

        private readonly int setPhaseInvertMsgCode;
		/// <summary>
		/// Unlike SetInputRoute, it ignores an out-of-range input and stores and sends nothing. The
		/// bounds test reads the array length before taking the lock.
		/// </summary>
		public void SetPhaseInvert(int input, bool invert)
		{
			if (input < 0 || input >= m_phaseInvert.Length)
				return;
			lock (m_lock)
			{
				m_phaseInvert[input] = invert;
				SendIntBoolMessage(this.setPhaseInvertMsgCode, input, m_phaseInvert[input]);
			}
		}

        private readonly int leqResetMsgCode;
        /// <summary>
        /// Sends a one-shot reset flag. No field records it, so the reset is not part of the stored
        /// state.
        /// </summary>
        public void ResetLeqA()
        {
            lock (m_lock)
            {
                SendBoolMessage(this.leqResetMsgCode, true);
            }
        }

        private readonly int peakHoldResetMsgCode;
        /// <summary>
        /// Uses the same one-shot pattern as ResetLeqA, with the peak-hold reset code.
        /// </summary>
        public void ResetPeakHold()
        {
            lock (m_lock)
            {
                SendBoolMessage(this.peakHoldResetMsgCode, true);
            }
        }
	}
}

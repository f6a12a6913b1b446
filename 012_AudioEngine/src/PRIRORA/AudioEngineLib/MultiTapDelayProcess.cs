/*
 * Keeps a local copy of a multi-tap delay's settings and sends each change over the connections.
 * Each setter stores a value under m_lock and sends it with that parameter's Set code.
 * ResendMessages packs the whole state into one message under the init code. Check compares every
 * stored value against the connection using the Get codes. Per-tap values live in one UserData per
 * tap, which the constructor creates and Init resets. Derived classes supply the tap count, the
 * output slot and every code pair.
 */
using System.Collections.Generic;
using AudioEngine;

namespace PRIRORA.AudioEngineLib
{
	/// <summary>Base class for MultiTapDelay</summary>
	public abstract class MultiTapDelayProcess : MonoProcessBlock, IInOutProcess
	{
        /// <summary>
        /// Number of band-pass coefficients kept per tap. UserData sizes its array from it, so
        /// after a Reset GetFilterCoeffs yields six floats per tap.
        /// </summary>
        public const int NumBpCoeffsPerTap = 5;

        /// <summary>
        /// Pairs the code Check uses to read a value back (Get) with the code a setter sends it
        /// with (Set).
        /// </summary>
        protected struct GetSetMessageCodes
        {
            public int Get, Set;
            public GetSetMessageCodes(int get, int set) { Get = get; Set = set; }
        }

        private readonly int initMsgCode;

        private readonly GetSetMessageCodes usedMsgCodes;
        private readonly GetSetMessageCodes inStateMsgCodes;
        private readonly GetSetMessageCodes inputRouteMsgCodes;
        private readonly GetSetMessageCodes mixMsgCodes;
        private readonly GetSetMessageCodes dezipCoeffsMsgCodes;
        private readonly GetSetMessageCodes gainMsgCodes;
        private readonly GetSetMessageCodes feedbackMsgCodes;
        private readonly GetSetMessageCodes filterTypeMsgCodes;
        private readonly GetSetMessageCodes filterCoeffsMsgCodes;
        private readonly GetSetMessageCodes delayTimeMsgCodes;
        private readonly GetSetMessageCodes lfoDeltaMsgCodes;
        private readonly GetSetMessageCodes lfoDepthMsgCodes;

        /// <summary>
        /// Holds one entry per tap and is filled only in the constructor, so NumTaps stays fixed
        /// for the object's life.
        /// </summary>
        private readonly List<UserData> taps = new List<UserData>();

        private bool inState;
        private double mix;
        private float dezipCoeff;

        /// <summary>
        /// The base receives inputRouteMsgCodes.Set as its route code, while this class keeps the
        /// whole pair so Check can use the Get code.
        /// </summary>
        protected MultiTapDelayProcess(ISendsToConnections connections,
                                       int delayNum,
                                       int numTaps,
                                       int outputStartSlot,
                                       int initMsgCode,
                                       GetSetMessageCodes usedMsgCodes,
                                       GetSetMessageCodes inStateMsgCodes,
                                       GetSetMessageCodes inputRouteMsgCodes,
                                       GetSetMessageCodes mixMsgCodes,
                                       GetSetMessageCodes dezipCoeffsMsgCodes,
                                       GetSetMessageCodes gainMsgCodes,
                                       GetSetMessageCodes feedbackMsgCodes,
                                       GetSetMessageCodes filterTypeMsgCodes,
                                       GetSetMessageCodes filterCoeffsMsgCodes,
                                       GetSetMessageCodes delayTimeMsgCodes,
                                       GetSetMessageCodes lfoDeltaMsgCodes,
                                       GetSetMessageCodes lfoDepthMsgCodes)
			: base(connections, delayNum, inputRouteMsgCodes.Set, outputStartSlot)
		{
			for (int i = 0; i < numTaps; ++i) this.taps.Add(new UserData());
            this.initMsgCode = initMsgCode;

            this.usedMsgCodes = usedMsgCodes;
            this.inStateMsgCodes = inStateMsgCodes;
            this.inputRouteMsgCodes = inputRouteMsgCodes;
            this.mixMsgCodes = mixMsgCodes;
            this.dezipCoeffsMsgCodes = dezipCoeffsMsgCodes;
            this.gainMsgCodes = gainMsgCodes;
            this.feedbackMsgCodes = feedbackMsgCodes;
            this.filterTypeMsgCodes = filterTypeMsgCodes;
            this.filterCoeffsMsgCodes = filterCoeffsMsgCodes;
            this.delayTimeMsgCodes = delayTimeMsgCodes;
            this.lfoDeltaMsgCodes = lfoDeltaMsgCodes;
            this.lfoDepthMsgCodes = lfoDepthMsgCodes;

			// Runs last, so the tap list is already filled when Init's Reset loop goes over it.
			Init();
		}

		public int NumTaps { get { return this.taps.Count; } }
        
		/// <summary>
		/// Returns to the starting state: flags and mix cleared, input routed to silence and every
		/// tap reset. It is sealed, so derived classes cannot change what the constructor runs.
		/// </summary>
		public sealed override void Init()
		{
            this.inState = false;
            this.mix = 0.0;
            this.dezipCoeff = 0f;
            
			m_inputRoute = FixedRoutes.SILENCE;

			this.taps.ForEach(tap => tap.Reset());
		}

		/// <summary>
		/// Holds the lock so no setter can change a value while the message is being packed. The
		/// Add order is the message layout: number, route, used, inState, mix and dezip
		/// coefficient. Then, for each tap, it adds gain, delay time, feedback, filter type, the
		/// LP/HP coefficient, the band-pass coefficients, and LFO delta and depth.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage msg = TxMessage.Allocate(this.initMsgCode, 512);
				msg.AddInt(this.Num);
				msg.AddInt(m_inputRoute);
				msg.AddBool(this.m_used);
                msg.AddBool(this.inState);
                msg.AddDouble(this.mix);
                msg.AddFloat(this.dezipCoeff);
                
				foreach (UserData userData in this.taps)
				{
					msg.AddDouble(userData.gain);
					msg.AddDouble(userData.delayTime);
					msg.AddDouble(userData.feedback);
					msg.AddInt(userData.filterType);
					msg.AddFloat(userData.coeffLPHP);
					foreach (float coeff in userData.coeffsBP) msg.AddFloat(coeff);
					msg.AddFloat(userData.lfoDelta);
					msg.AddDouble(userData.lfoDepth);
				}

				connectionsForResend.SendMessage(msg, false);
			}
		}

		public bool InState
		{
			set
			{
				lock (m_lock)
				{
                    this.inState = value;
					this.SendBoolMessage(this.inStateMsgCodes.Set, this.inState);
				}
			}
		}

		public double Mix
		{
			set
			{
				lock (m_lock)
				{
                    this.mix = value;
					this.SendDoubleMessage(this.mixMsgCodes.Set, this.mix);
				}
			}
		}

		public double DezipCoeff
		{
			set
			{
				lock (m_lock)
				{
                    // Narrows the double to float before storing, so both the sent value and the
                    // value Check compares are that float.
                    this.dezipCoeff = (float)value;
					this.SendFloatMessage(this.dezipCoeffsMsgCodes.Set, this.dezipCoeff);
				}
			}
		}

		/// <summary>
		/// All tap setters share this pattern. The tap index is used on the list without a check,
		/// so a value outside 0..NumTaps-1 throws ArgumentOutOfRangeException before anything is
		/// stored or sent. The message carries the tap index and the stored value.
		/// </summary>
		public void SetGain(int tap, double gain)
		{
			lock (m_lock)
			{
				this.taps[tap].gain = gain;
				this.SendIntDoubleMessage(this.gainMsgCodes.Set, tap, this.taps[tap].gain);
			}
		}

		public void SetDelayTime(int tap, double delayTime)
		{
			lock (m_lock)
			{
				this.taps[tap].delayTime = delayTime;
				this.SendIntDoubleMessage(this.delayTimeMsgCodes.Set, tap, this.taps[tap].delayTime);
			}
		}

		public void SetFeedback(int tap, double feedback)
		{
			lock (m_lock)
			{
				this.taps[tap].feedback = feedback;
				this.SendIntDoubleMessage(this.feedbackMsgCodes.Set, tap, this.taps[tap].feedback);
			}
		}

		public void SetFilterType(int tap, float filterType)
		{
			lock (m_lock)
			{
				// Rounds by adding 0.5 and then truncating: 1.6 becomes 2 and 1.4 becomes 1.
				// Truncation goes toward zero, so -0.7 gives 0.
				this.taps[tap].filterType = (int)(filterType + 0.5f);
				this.SendIntIntMessage(this.filterTypeMsgCodes.Set, tap, this.taps[tap].filterType);
			}
		}

		/// <summary>
		/// Copies coeffsBP into the tap's existing array one element at a time. A longer array than
		/// NumBpCoeffsPerTap throws after coeffLPHP is already stored. A shorter one leaves the
		/// trailing coefficients as they were.
		/// </summary>
		public void SetFilterCoeffs(int tap, double coeffLPHP, double[] coeffsBP)
		{
			lock (m_lock)
			{
				this.taps[tap].coeffLPHP = (float)coeffLPHP;
                for (int i = 0; i < coeffsBP.Length; ++i)
                {
                    this.taps[tap].coeffsBP[i] = (float)coeffsBP[i];
                }
                // Sends the combined array from GetFilterCoeffs, with the LP/HP value first, which
                // is the same layout Check compares.
                var coeffs = GetFilterCoeffs(tap);
				this.SendIntFloatArrayMessage((int)this.filterCoeffsMsgCodes.Set, tap, coeffs);
			}
		}

		public void SetLfoDelta(int tap, double lfoDelta)
		{
			lock (m_lock)
			{
				this.taps[tap].lfoDelta = (float)lfoDelta;
				this.SendIntFloatMessage((int)this.lfoDeltaMsgCodes.Set, tap, this.taps[tap].lfoDelta);
			}
		}

		public void SetLfoDepth(int tap, double lfoDepth)
		{
			lock (m_lock)
			{
				this.taps[tap].lfoDepth = lfoDepth;
				this.SendIntDoubleMessage((int)this.lfoDepthMsgCodes.Set, tap, this.taps[tap].lfoDepth);
			}
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first mismatch. Inside the loop, res &amp;&amp; skips
		/// every later check once one has failed, so the result turns false as soon as any value
		/// differs. Each per-tap check passes the tap index in both index arguments.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool res = 
				this.CheckInt(connection, this.inputRouteMsgCodes.Get, "multi-tap delay inputRoute", m_inputRoute) &&
				this.CheckBool(connection, this.usedMsgCodes.Get, "multi-tap delay used", m_used) &&
                this.CheckBool(connection, this.inStateMsgCodes.Get, "multi-tap delay inState", this.inState) &&
                this.CheckDouble(connection, this.mixMsgCodes.Get, "multi-tap delay mix", this.mix) &&
                this.CheckFloat(connection, this.dezipCoeffsMsgCodes.Get, "multi-tap delay dezip coeff", this.dezipCoeff);

            for (int i = 0; i < this.NumTaps; ++i)
			{
                var userData = this.taps[i];
				res = res &&
					this.CheckSIntIntDouble(connection, this.gainMsgCodes.Get, "multi-tap delay gain", i, i, userData.gain) &&
					this.CheckSIntIntDouble(connection, this.delayTimeMsgCodes.Get, "multi-tap delay delay time", i, i, userData.delayTime) &&
					this.CheckSIntIntDouble(connection, this.feedbackMsgCodes.Get, "multi-tap delay feedback", i, i, userData.feedback) &&
					this.CheckSIntIntInt(connection, this.filterTypeMsgCodes.Get, "multi-tap delay filter type", i, i, userData.filterType);

                float[] coeffs = GetFilterCoeffs(i);
				res = res &&
					this.CheckSIntIntFloatArray(connection, this.filterCoeffsMsgCodes.Get, "multi-tap delay filter coeffs", i, i, coeffs);

                res = res &&
					this.CheckSIntIntFloat(connection, this.lfoDeltaMsgCodes.Get, "multi-tap delay lfo delta", i, i, userData.lfoDelta) &&
					this.CheckSIntIntDouble(connection, this.lfoDepthMsgCodes.Get, "multi-tap delay lfo depth", i, i, userData.lfoDepth);
			}

			return res;
		}

		/// <summary>
		/// Builds a new array of 1 + band-pass count floats. With five band-pass entries, index 0
		/// holds coeffLPHP and indexes 1..5 hold coeffsBP[0..4].
		/// </summary>
		private float[] GetFilterCoeffs(int tap)
		{
			var numExtra = this.taps[tap].coeffsBP.Length;
			var list = new float[1 + numExtra];
			list[0] = this.taps[tap].coeffLPHP;
			for (int i = 0; i < numExtra; ++i)
				list[i + 1] = this.taps[tap].coeffsBP[i];
			return list;
		}
	}
}

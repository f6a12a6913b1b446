/*
 * Keeps a local copy of a classic phaser's settings. Each property setter stores its value under
 * m_lock and sends it with a fixed code. ResendMessages packs every setting into one message, and
 * Check reads each one back with the code one above its setter's. The input route code goes to the
 * base class. Every property is write-only, so the stored values are read only when resending or
 * checking.
 */
namespace PRIRORA.AudioEngineLib
{
	public class PhaserClassicProcess : MonoProcessBlock, IInOutProcess, ISampleRateAwareProcess
	{
		/// <summary>
		/// Init runs here, so the copy starts at its defaults before any setter or resend.
		/// </summary>
		public PhaserClassicProcess(ISendsToConnections connections, int phaserClassicNum)
			: base(connections, phaserClassicNum, 2506, FixedRoutes.PHASER_CLASSIC_START_SLOT)
		{
			Init();
		}

        private bool inState;
        private float dezipCoeff;
        private float dezipCoeffPoles;
        private double mix;
        private double feedback;
        private float lfoDelta;
        private double lfoDepth;
        private float centerFreq;
        private double sampleRate;
        private int poles;

		/// <summary>
		/// Routes the input to silence and sets everything to zero or false, except sampleRate at
		/// 44100 and poles at 1.
		/// </summary>
		public override void Init()
		{
			m_inputRoute = FixedRoutes.SILENCE;

            this.inState = false;
            this.dezipCoeff = 0.0f;
            this.dezipCoeffPoles = 0.0f;
            this.mix = 0.0;
            this.feedback = 0.0;
            this.lfoDelta = 0.0f;
            this.lfoDepth = 0.0;
            this.centerFreq = 0.0f;
            this.sampleRate = 44100.0;
            this.poles = 1;
		}

		/// <summary>
		/// Packs the full state under the lock. The Add order is the message layout: number, used,
		/// inState, route, the two dezip coefficients, mix, feedback, LFO delta and depth, centre
		/// frequency, sample rate and pole count. Reordering these calls changes the layout.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage msg = TxMessage.Allocate(2500, 128);
				msg.AddInt(Num);
				msg.AddBool(m_used);
                msg.AddBool(this.inState);
				msg.AddInt(m_inputRoute);
                msg.AddFloat(this.dezipCoeff);
                msg.AddFloat(this.dezipCoeffPoles);
                msg.AddDouble(this.mix);
                msg.AddDouble(this.feedback);
                msg.AddFloat(this.lfoDelta);
                msg.AddDouble(this.lfoDepth);
                msg.AddFloat(this.centerFreq);
                msg.AddDouble(this.sampleRate);
                msg.AddInt(this.poles);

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
                    SendBoolMessage(2504, this.inState);
                }
			}
		}

		/// <summary>
		/// Kept apart from DezipCoeffPoles; each has its own code and its own place in the resend
		/// message.
		/// </summary>
		public float DezipCoeff
		{
			set
			{
                lock (m_lock)
                {
                    this.dezipCoeff = value;
                    SendFloatMessage(2510, this.dezipCoeff);
                }
			}
		}

        public float DezipCoeffPoles
        {
            set
            {
                lock (m_lock)
                {
                    this.dezipCoeffPoles = value;
                    SendFloatMessage(2514, this.dezipCoeffPoles);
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
                    SendDoubleMessage(2508, this.mix);
                }
			}
		}

		public double Feedback
		{
			set
			{
                lock (m_lock)
                {
                    this.feedback = value;
                    SendDoubleMessage(2520, this.feedback);
                }
			}
		}

		public float LfoDelta
		{
			set
			{
                lock (m_lock)
                {
                    this.lfoDelta = value;
                    SendFloatMessage(2522, this.lfoDelta);
                }
			}
		}

		public double LfoDepth
		{
			set
			{
                lock (m_lock)
                {
                    this.lfoDepth = value;
                    SendDoubleMessage(2524, this.lfoDepth);
                }
			}
		}

		public float CenterFreq
		{
			set
			{
                lock (m_lock)
                {
                    this.centerFreq = value;
                    SendFloatMessage(2516, this.centerFreq);
                }
			}
		}

		/// <summary>
		/// Explicit interface member, so it is set through ISampleRateAwareProcess. The value is
		/// also included in the resend message.
		/// </summary>
		double ISampleRateAwareProcess.SampleRate
		{
			set
			{
                lock (m_lock)
                {
                    this.sampleRate = value;
                    SendDoubleMessage(2518, this.sampleRate);
                }
			}
		}

		/// <summary>
		/// Stored as given, with no range check, and sent as an int.
		/// </summary>
		public int Poles
		{
            set
            {
                lock (m_lock)
                {
                    this.poles = value;
                    SendIntMessage(2512, this.poles);
                }
            }
		}

		/// <summary>
		/// Each comparison uses the code one above its setter's; for example, 2504 sends inState
		/// and 2505 checks it. The leading true has no effect, and &amp;&amp; stops at the first
		/// mismatch.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool res = true &&
				CheckInt(connection, 2507, "classic phaser input route", m_inputRoute) &&
				CheckBool(connection, 2503, "classic phaser used", m_used) &&
                CheckBool(connection, 2505, "classic phaser inState", this.inState) &&
                CheckFloat(connection, 2511, "classic phaser dezipCoeff", this.dezipCoeff) &&
                CheckFloat(connection, 2515, "classic phaser dezipCoeffPoles", this.dezipCoeffPoles) &&
                CheckDouble(connection, 2509, "classic phaser mix", this.mix) &&
                CheckDouble(connection, 2521, "classic phaser feedback", this.feedback) &&
                CheckFloat(connection, 2523, "classic phaser LFODelta", this.lfoDelta) &&
                CheckDouble(connection, 2525, "classic phaser LFODepth", this.lfoDepth) &&
                CheckFloat(connection, 2517, "classic phaser centerFreq", this.centerFreq) &&
                CheckDouble(connection, 2519, "classic phaser sampleRate", this.sampleRate) &&
                CheckInt(connection, 2513, "classic phaser poles", this.poles);

			return res;
		}
	}
}

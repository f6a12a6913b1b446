/*
 * Keeps a local copy of a mono pitch shifter's settings. Setters store values under m_lock and
 * send them with fixed codes. ResendMessages packs the whole state into one message, and Check
 * reads each value back with the code one above its setter's.
 */
namespace PRIRORA.AudioEngineLib
{
	public class PitchShifterProcess : MonoProcessBlock, IInOutProcess, ISampleRateAwareProcess
	{
		/// <summary>
		/// Initial sample rate that Init sets, kept until the ISampleRateAwareProcess setter
		/// replaces it.
		/// </summary>
		public const double INIT_SAMPLE_RATE = 99999.0;

		public PitchShifterProcess(ISendsToConnections connections, int shifterNum)
			: base(connections, shifterNum, 3206, FixedRoutes.PITCH_SHIFTER_START_SLOT)
		{
			Init();
		}

        private bool inState;
        private double sampleRate;
        private double delay;
        private float pitch;
        private float feedback;
        private float mix;

		/// <summary>
		/// Everything starts off or at zero, except mix, which starts at 1, and sampleRate, which
		/// starts at INIT_SAMPLE_RATE.
		/// </summary>
		public override void Init()
		{
			m_inputRoute = FixedRoutes.SILENCE;

            this.inState = false;
            this.sampleRate = INIT_SAMPLE_RATE;
            this.delay = 0;
            this.pitch = 0.0f;
            this.feedback = 0.0f;
            this.mix = 1.0f;
		}

		/// <summary>
		/// The Add order is the message layout. Pitch is packed before delay, so this order, not
		/// the order of the fields, is what any parser must follow.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage msg = TxMessage.Allocate(3200, 128);
				msg.AddInt(Num);
				msg.AddBool(m_used);
				msg.AddInt(m_inputRoute);
				msg.AddBool(this.inState);
				msg.AddDouble(this.sampleRate);
                msg.AddFloat(this.pitch);
                msg.AddDouble(this.delay);
                msg.AddFloat(this.feedback);
                msg.AddFloat(this.mix);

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
                    SendBoolMessage(3204, this.inState);
                }
			}
		}

		/// <summary>
		/// Explicit interface member, reachable only through an ISampleRateAwareProcess reference.
		/// </summary>
		double ISampleRateAwareProcess.SampleRate
		{
			set
			{
                lock (m_lock)
                {
                    this.sampleRate = value;
                    SendDoubleMessage(3216, this.sampleRate);
                }
			}
		}

		public float Pitch
		{
			set
			{
                lock (m_lock)
                {
                    this.pitch = value;
                    SendFloatMessage(3208, this.pitch);
                }
			}
		}

		public double Delay
		{
			set
			{
                lock (m_lock)
                {
                    this.delay = value;
                    SendDoubleMessage(3210, this.delay);
                }
			}
		}

		public float Feedback
		{
			set
			{
                lock (m_lock)
                {
                    this.feedback = value;
                    SendFloatMessage(3212, this.feedback);
                }
			}
		}

		public float Mix
		{
			set
			{
                lock (m_lock)
                {
                    this.mix = value;
                    SendFloatMessage(3214, this.mix);
                }
			}
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first mismatch. Delay is compared as a double and
		/// pitch as a float, matching their field types.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool res = true &&
				CheckBool(connection, 3203, "Pitch Shifter used", m_used) &&
				CheckInt(connection, 3207, "Pitch Shifter input route", m_inputRoute) &&
                CheckBool(connection, 3205, "Pitch Shifter inState", this.inState) &&
                CheckDouble(connection, 3217, "Pitch Shifter sample rate", this.sampleRate) &&
                CheckDouble(connection, 3211, "Pitch Shifter delay", this.delay) &&
                CheckFloat(connection, 3209, "Pitch Shifter pitch", this.pitch) &&
                CheckFloat(connection, 3213, "Pitch Shifter feedback", this.feedback) &&
                CheckFloat(connection, 3215, "Pitch Shifter mix", this.mix);

			return res;
		}
	}
}

/*
 * Keeps a fader's input route and gain, sends gain changes under m_lock, and can resend or read
 * back both values.
 */
namespace PRIRORA.AudioEngineLib
{
	public sealed class FaderProcess : FaderProcessBlock
	{
		private double gain;

		public FaderProcess(ISendsToConnections connections, int faderNum)
			: base(connections, faderNum, 302, FixedRoutes.FADER_START_SLOT)
		{
			Init();
		}

		public override void Init()
		{
			m_inputRoute = FixedRoutes.SILENCE;
			gain = 0.0;
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage tx = TxMessage.Allocate(300, 128);
				tx.AddInt(Num);
				tx.AddInt(m_inputRoute);
				tx.AddFloat((float)gain);
				connectionsForResend.SendMessage(tx, false);
			}
		}

		/// <summary>
		/// Gain is held as a double but sent and checked as a float, so on read-back a stored 0.1
		/// is compared against (float)0.1 rather than the double.
		/// </summary>
		public override double Gain
		{
			get { return gain; }
			set
			{
				lock (m_lock)
				{
					gain = value;
					SendFloatMessage(304, (float)gain);
				}
			}
		}		

		public override bool Check(Connection connection)
		{
			bool result = true;
			result = result && CheckInt(connection, 303, "fader input route", m_inputRoute);
			result = result && CheckFloat(connection, 305, "fader gain", (float)gain);
			return result;
		}
	}
}

/*
 * A delay block whose maximum length depends on which DSP option is active. It resends its state
 * in one message and checks each value back.
 */
namespace PRIRORA.AudioEngineLib
{
	public class LongDelayProcess : DelayProcess
	{
		public LongDelayProcess(ISendsToConnections connections, int delayNum)
			: base(connections, delayNum,
					904,
					902,
					906,
					FixedRoutes.LONG_DELAY_START_SLOT)
		{
			Init();
		}

		public override uint MaxDelaySamples
		{
			get 
			{
				// Live DSP is tested first, so if both options were set the limit would be 192000
				// samples; with neither set, the maximum is 0.
				if (Options.Options.UsesLiveDsp)
					return 192000;
				if (Options.Options.UsesBroadcastDsp)
					return 288000;
				return 0;
			}
		}

		public sealed override void Init()
		{
			m_inputRoute = FixedRoutes.SILENCE;
			m_delaySamples = MinDelaySamples;
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage tx = TxMessage.Allocate(900, 128);
				tx.AddInt(Num);
				tx.AddBool(m_inState);
				tx.AddInt(m_inputRoute);
				tx.AddUInt(m_delaySamples);
				connectionsForResend.SendMessage(tx, false);
			}
		}

		public override bool Check(Connection connection)
		{
			// &= runs every check even after a failure, so all mismatches are reported, unlike the
			// && chains in the other blocks.
			bool allChecked = CheckBool(connection, 903, "long delay inState", m_inState);
			allChecked &= CheckInt(connection, 905, "long delay input route", m_inputRoute);
			allChecked &= CheckUInt(connection, 907, "long delay sample length", m_delaySamples);

			return allChecked;
		}
	}
}

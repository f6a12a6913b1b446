/*
 * Control-side state for an analyser block with a single input, a fixed set of MAX_BANDS meters
 * and settings mirrored to the audio engine as messages derived from BASE. Setters send BASE plus
 * an even offset under m_lock, Check queries BASE plus the next odd offset, and ResendMessages
 * sends the whole state with BASE itself. The sample rate can be set only through
 * ISampleRateAwareProcess.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioEngineLib
{
	public class RtaProcess : MeteredProcessBlock, IInOutProcess, ISampleRateAwareProcess
	{
		const int BASE = 3600;

		int m_setInputRouteMsgCode;
		int m_outputStartSlot;
		int m_inputRouteNum;
		bool m_inState;
		int m_numBands;
		int m_speed;
		bool m_peakMode;
		double m_sampleRate;

		public const int MAX_BANDS = 32;
		public const double INIT_SAMPLE_RATE = 99999;


		public RtaProcess(ISendsToConnections connections, Int32 rtaNum)
			: base(connections, rtaNum, CreateMeterIds(rtaNum))
		{
			this.m_setInputRouteMsgCode = BASE + 6;
			this.m_outputStartSlot = 0;

			Init();
			PriroraAssert.Assert(false, "RTAs are an aborted work in progress and not supported by the DSP, no sample store slot etc.");
		}
		/// <summary>
		/// Gives each analyser its own run of MAX_BANDS meter indices starting at rtaNum * 32, so
		/// analyser 2 gets indices 64 to 95 and the runs never overlap.
		/// </summary>
		private static List<MeterID> CreateMeterIds(int rtaNum)
		{
			List<MeterID> result = new List<MeterID>();
			int i = rtaNum * MAX_BANDS;

			// 32 bands for RTA
			for (int k = 0; k < MAX_BANDS; k++)
			{
				result.Add(new MeterID(0x0A, i + k));
			}
			return result;
		}

		public override void Init()
		{
			m_inputRouteNum = FixedRoutes.SILENCE;

			m_inState = false;
			m_numBands = MAX_BANDS;			// default, number of points along the X-axis
			m_speed = 0;
			m_peakMode = false;				// not PeakMode
			m_sampleRate = INIT_SAMPLE_RATE;	// garbage, we update this anytime the Sample Rate changes.
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage message = TxMessage.Allocate(BASE, 128);

				message.AddInt(Num);
				message.AddBool(m_used);
				message.AddBool(m_inState);
				message.AddInt(m_inputRouteNum);
				message.AddInt(m_numBands);
				message.AddInt(m_speed);
				message.AddBool(m_peakMode);
				message.AddDouble(m_sampleRate);

				connectionsForResend.SendMessage(message, false);
			}
		}

		public override int NumInputs
		{
			get { return 1; }
		}

		public override int NumOutputs
		{
			get { return 1; }
		}

		/// <summary>
		/// The input index is ignored because the block has one input; the route is stored and sent
		/// with BASE + 6, and Check reads it back with BASE + 7.
		/// </summary>
		public override void SetInputRoute(int input, int route)
		{
			lock (m_lock)
			{
				m_inputRouteNum = route;
				SendIntMessage(this.m_setInputRouteMsgCode, m_inputRouteNum);
			}
		}

		public override int GetInputRoute(int input)
		{
			int routeNum;
			lock (m_lock)
			{
				routeNum = m_inputRouteNum;
			}
			return routeNum;
		}

		/// <summary>
		/// Every output index maps to the same slot, m_outputStartSlot + Num, which with a start
		/// slot of 0 is simply the block number.
		/// </summary>
		public override int GetOutputSlot(int output)
		{
			return m_outputStartSlot + Num;
		}

		public bool InState
		{
			set
			{
				lock (m_lock)
				{
					m_inState = value;
					SendBoolMessage(BASE+4, m_inState);
				}
			}
		}

		/// <summary>
		/// As an explicit interface member, this can be set only through ISampleRateAwareProcess;
		/// until that happens, ResendMessages sends INIT_SAMPLE_RATE.
		/// </summary>
		double ISampleRateAwareProcess.SampleRate
		{
			set 
			{
				lock (m_lock)
				{
					m_sampleRate = value;
					SendDoubleMessage(BASE + 14, m_sampleRate);
				}
			}
		}

		public int NumBands
		{
			set 
			{
				lock (m_lock)
				{
					m_numBands = value;
					SendIntMessage(BASE + 8, m_numBands);
				}
			}
		}

		public int Speed
		{
			set 
			{
				lock (m_lock)
				{
					m_speed = value;
					SendIntMessage(BASE + 12, m_speed);
				}
			}
		}

		public bool PeakMode
		{
			set 
			{
				lock (m_lock)
				{
					m_peakMode = value;
					SendBoolMessage(BASE + 10, m_peakMode);
				}
			}
		}

		/// <summary>
		/// &amp;&amp; stops at the first mismatch, so the fields after it are not queried.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool ok = true;

			ok = ok && CheckBool(connection, BASE + 3, "RTA used", m_used);
			ok = ok && CheckInt(connection, BASE + 7, "RTA input route", m_inputRouteNum);
			ok = ok && CheckBool(connection, BASE + 5, "RTA inState", m_inState);
			ok = ok && CheckInt(connection, BASE + 9, "RTA num bands", m_numBands);
			ok = ok && CheckInt(connection, BASE + 13, "RTA speed", m_speed);
			ok = ok && CheckBool(connection, BASE + 11, "RTA peak mode", m_peakMode);
			ok = ok && CheckDouble(connection, BASE + 15, "RTA sample rate", m_sampleRate);
			return ok;
		}
	}
}

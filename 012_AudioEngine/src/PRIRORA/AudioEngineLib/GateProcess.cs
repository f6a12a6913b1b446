/*
 * Mirrors one gate block in the engine. Each setter stores its value under m_lock and sends it
 * with a fixed code, ResendMessages packs the whole state into one message, and Check queries each
 * value back. Query codes sit one above the matching set codes: for example, Slope is set with 810
 * and Check reads 811. Settings are stored as doubles but mostly sent as floats, so the checks
 * compare against the float casts.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
	public sealed class GateProcess : DynProcessBlock, IInOutProcess, IFormattableProcess
	{
		/// <summary>
		/// Init writes this sample rate into m_sampleRate; ResendMessages sends it, and Check reads
		/// it back with code 839.
		/// </summary>
		public const double INIT_SAMPLE_RATE = 99999;

		private bool inState;
		private bool peakMode;
		private double slope;
		private int hold;
		private double depth;
		private double hyst;
		private double threshold;
		private double attack;
		private double release;
		private uint scWriteGroup; // default same as gate number
		private uint scReadGroup; // default same as gate number
		private double knee;
		private bool duckMode;

		/// <summary>
		/// The codes handed to the base pair with Check queries one higher: 804/805 input route,
		/// 806/807 sidechain route, 826/827 filter in, 828/829 HPF frequency, 830/831 LPF frequency
		/// and 838/839 sample rate.
		/// </summary>
		public GateProcess(ISendsToConnections connections, int gateNum)
			: base(connections, gateNum, 
					804,
					806,
					826,
					828,
					830,
					838,
					FixedRoutes.GATE_START_SLOT,
					FixedRoutes.GATE_KEY_START_SLOT,
					new List<int> { 2, 3 })
		{
			Init();
		}

		/// <summary>
		/// Both sidechain groups default to the gate's own Num, converted to uint, so gate 5 reads
		/// and writes group 5.
		/// </summary>
		public override void Init()
		{	
			m_inputRoute = FixedRoutes.SILENCE;
			m_sidechainRoute = FixedRoutes.SILENCE;
			inState = false;
			peakMode = false;
			m_sampleRate = INIT_SAMPLE_RATE;
			slope = 0.0;
			hold = 0;
			depth = 0.0;
			hyst = 0.0;
			threshold = 0.0;
			attack = 0.0;
			release = 0.0;
			m_filtIn = false;
			m_HpfFreqW0 = 1.0;
			m_LpfFreqW0 = 1.0;
			scWriteGroup = (uint)Num;
			scReadGroup = (uint)Num;
			knee = 0.0;
			duckMode = false;
		}
		
		/// <summary>
		/// Fields are appended in a fixed order with fixed types, so reordering one or changing its
		/// type shifts the position of every later field in the message.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage tx = TxMessage.Allocate(800, 128);
				tx.AddInt(Num);
				tx.AddBool(inState);
				tx.AddInt(m_inputRoute);
				// The sidechain value comes from GetSidechainFeedRoute rather than straight from
				// m_sidechainRoute, and Check compares the same computed value.
				tx.AddInt(GetSidechainFeedRoute());
				tx.AddBool(peakMode);
				tx.AddDouble(m_sampleRate);
				tx.AddFloat((float)slope);
				// hold is an int, sent as an int here as by the Hold setter.
				tx.AddInt(hold);
				tx.AddFloat((float)depth);
				tx.AddFloat((float)hyst);
				tx.AddFloat((float)threshold);
				tx.AddFloat((float)attack);
				tx.AddFloat((float)release);
				tx.AddBool(m_filtIn);
				tx.AddFloat((float)m_HpfFreqW0);
				tx.AddFloat((float)m_LpfFreqW0);
				tx.AddUInt(scWriteGroup);
				tx.AddUInt(scReadGroup);
				tx.AddFloat((float)knee);
				tx.AddBool(duckMode);
				connectionsForResend.SendMessage(tx, false);
			}
		}

		// setters
		public bool InState
		{
			set
			{
				lock (m_lock)
				{
					inState = value;
					SendBoolMessage(802, inState);
				}
			}
		}

		public bool PeakMode
		{
			set
			{
				lock (m_lock)
				{
					peakMode = value;
					SendBoolMessage(824, peakMode);
				}
			}
		}

		public double Slope
		{
			set
			{
				lock (m_lock)
				{
					slope = value;
					// The float cast happens only when sending; slope itself keeps double
					// precision for later resends.
					SendFloatMessage(810, (float)slope);
				}
			}
		}

		public int Hold
		{
			set
			{
				lock (m_lock)
				{
					hold = value;
					SendIntMessage(812, hold);
				}
			}
		}

		public double Depth
		{
			set
			{
				lock (m_lock)
				{
					depth = value;
					SendFloatMessage(814, (float)depth);
				}
			}
		}

		public double Hyst
		{
			set
			{
				lock (m_lock)
				{
					hyst = value;
					SendFloatMessage(816, (float)hyst);
				}
			}
		}

		public double Threshold
		{
			set
			{
				lock (m_lock)
				{
					threshold = value;
					SendFloatMessage(818, (float)threshold);
				}
			}
		}

		public double Attack
		{
			set
			{
				lock (m_lock)
				{
					attack = value;
					SendFloatMessage(820, (float)attack);
				}
			}
		}

		public double Release
		{
			set
			{
				lock (m_lock)
				{
					release = value;
					SendFloatMessage(822, (float)release);
				}
			}
		}

		public uint WriteGroup
		{
			set
			{
				lock (m_lock)
				{
					scWriteGroup = value;
					SendUIntMessage(832, scWriteGroup);
				}
			}
		}

		public uint ReadGroup
		{
			set
			{
				lock (m_lock)
				{
					scReadGroup = value;
					SendUIntMessage(834, scReadGroup);
				}
			}
		}

		public double Knee
		{
			set
			{
				lock (m_lock)
				{
					knee = value;
					SendFloatMessage(836, (float)knee);
				}
			}
		}

		public bool DuckMode
		{
			set
			{
				lock (m_lock)
				{
					duckMode = value;
					SendBoolMessage(840, duckMode);
				}
			}
		}

		// tests
		public override bool Check(Connection connection)
		{
			// Uses &&, so checking stops at the first mismatch and later queries are not sent. The
			// sample rate is the only value compared as a double.
			bool result = true;
			result = result && CheckInt(connection, 805, "gate input route", m_inputRoute );
			result = result && CheckInt(connection, 807, "gate sidechain route", GetSidechainFeedRoute());
			result = result && CheckBool(connection, 803, "gate inState", inState);
			result = result && CheckBool(connection, 825, "gate peakMode", peakMode);
			result = result && CheckDouble(connection, 839, "gate sample rate", m_sampleRate);
			result = result && CheckFloat(connection, 811, "gate slope", (float)slope);
			result = result && CheckInt(connection, 813, "gate hold", hold);
			result = result && CheckFloat(connection, 815, "gate depth", (float)depth);
			result = result && CheckFloat(connection, 817, "gate hyst", (float)hyst);
			result = result && CheckFloat(connection, 819, "gate threshold", (float)threshold);
			result = result && CheckFloat(connection, 821, "gate attack", (float)attack);
			result = result && CheckFloat(connection, 823, "gate release", (float)release);
			result = result && CheckBool(connection, 827, "gate filt in", m_filtIn);
			result = result && CheckFloat(connection, 829, "gate HPF normalised frequency", (float)m_HpfFreqW0);
			result = result && CheckFloat(connection, 831, "gate LPF normalised frequency", (float)m_LpfFreqW0);
			result = result && CheckUInt(connection, 833, "gate sidechain write group", scWriteGroup);
			result = result && CheckUInt(connection, 835, "gate sidechain read group", scReadGroup);
			result = result && CheckBool(connection, 841, "gate duckMode", duckMode);
			return result;
		}
	}
}

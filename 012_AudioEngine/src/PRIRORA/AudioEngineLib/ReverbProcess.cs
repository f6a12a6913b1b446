/*
 * Defines the control-side state for the hall-type reverbs and for the mono reverb, each mirroring
 * its parameters to the audio engine as messages. The abstract hall class keeps every message code
 * in readonly GetSetMessageCodes pairs supplied by its subclasses, so the recording room, stadium
 * and tight variants differ only in their codes, output start slot and initial early-reflection
 * type. The mono class hard-codes its codes instead. In both, a setter stores a value and sends it
 * with a set code under m_lock, ResendMessages sends the whole state at once, and Check reads each
 * value back with a get code.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioEngineLib
{
	//
	// This is the "Hall Reverb" process block.
	// Don't confuse this with "ReverbProcess" which is the
	// "reverb" block.
	//
	public abstract class ReverbHallProcess : StereoProcessBlock, IInOutProcess
	{
		/// <summary>
		/// Pairs the code used to query a parameter with the code used to change it: setters send
		/// Set and Check queries Get. In every pair built here Get is Set plus one, for example
		/// (5705, 5704) for the recording room's in-state.
		/// </summary>
		protected struct GetSetMessageCodes
		{
			public int Get;
			public int Set;
			public GetSetMessageCodes(int get, int set)
			{
				Get = get;
				Set = set;
			}
		}

		/// <summary>
		/// Code of the single full-state message built by ResendMessages, e.g. 5700 for the
		/// recording room and 5800 for the stadium.
		/// </summary>
		private readonly int m_initMsgCode;
		private readonly GetSetMessageCodes m_usedMsgCodes;
		private readonly GetSetMessageCodes m_inStateMsgCodes;
		private readonly GetSetMessageCodes m_inputRouteMsgCodes;
		private readonly GetSetMessageCodes m_mixMsgCodes;
		private readonly GetSetMessageCodes m_preDelayMsgCodes;
		private readonly GetSetMessageCodes m_erMixMsgCodes;
		private readonly GetSetMessageCodes m_erTypeMsgCodes;
		private readonly GetSetMessageCodes m_erSizeMsgCodes;
		private readonly GetSetMessageCodes m_erDensityMsgCodes;
		private readonly GetSetMessageCodes m_erLengthMsgCodes;
		private readonly GetSetMessageCodes m_erCurveMsgCodes;
		private readonly GetSetMessageCodes m_sizeMulMsgCodes;
		private readonly GetSetMessageCodes m_decayMsgCodes;
		private readonly GetSetMessageCodes m_erLowDampMsgCodes;
		private readonly GetSetMessageCodes m_erHighDampMsgCodes;
		private readonly GetSetMessageCodes m_verbLowDampMsgCodes;
		private readonly GetSetMessageCodes m_verbHighDampMsgCodes;


		// ocls_reverbHall_defaults;
		private bool m_inState;
		/// <summary>
		/// Mix and ER mix are doubles and go out through double messages and CheckDouble, while the
		/// damping and size parameters are floats; the field type decides which Add, Send and Check
		/// call must be used.
		/// </summary>
		private double m_mix;
		private uint m_preDelay;
		private double m_erMix;
		private int m_erType;
		private float m_erSize;
		private float m_erDensity;
		private float m_erLength;
		private float m_erCurve;
		private float m_sizeMul;
		private float m_decay;
		private float m_erLowDamp;
		private float m_erHighDamp;
		private float m_verbLowDamp;
		private float m_verbHighDamp;

		/// <summary>
		/// Early-reflection type chosen by the subclass. Init copies it into m_erType, so a reset
		/// returns each variant to its own type rather than to a shared default.
		/// </summary>
		private readonly int m_initErType;

		/// <summary>
		/// Subclasses pass their output start slot, the full-state message code and one code pair
		/// per parameter; inputRouteMsgCodes.Set also goes to the base as its input-route code.
		/// </summary>
		protected ReverbHallProcess(
			ISendsToConnections connections,
			Int32 verbNum,
			Int32 outputStartSlot,
			Int32 initMsgCode,
			GetSetMessageCodes usedMsgCodes,
			GetSetMessageCodes inStateMsgCodes,
			GetSetMessageCodes inputRouteMsgCodes,
			GetSetMessageCodes mixMsgCodes,
			GetSetMessageCodes preDelayMsgCodes,
			GetSetMessageCodes erMixMsgCodes,
			GetSetMessageCodes erTypeMsgCodes,
			GetSetMessageCodes erSizeMsgCodes,
			GetSetMessageCodes erDensityMsgCodes,
			GetSetMessageCodes erLengthMsgCodes,
			GetSetMessageCodes erCurveMsgCodes,
			GetSetMessageCodes sizeMulMsgCodes,
			GetSetMessageCodes decayMsgCodes,
			GetSetMessageCodes erLowDampMsgCodes,
			GetSetMessageCodes erHighDampMsgCodes,
			GetSetMessageCodes verbLowDampMsgCodes,
			GetSetMessageCodes verbHighDampMsgCodes,
			NetworkTypes.ReverbHallERType initErType = ReverbHallERType.RecordingRoom)
			: base(connections, verbNum, inputRouteMsgCodes.Set, outputStartSlot)
		{

			this.m_initMsgCode = initMsgCode;
			this.m_usedMsgCodes = usedMsgCodes;
			this.m_inStateMsgCodes = inStateMsgCodes;
			this.m_inputRouteMsgCodes = inputRouteMsgCodes;
			this.m_mixMsgCodes = mixMsgCodes;
			this.m_preDelayMsgCodes = preDelayMsgCodes;
			this.m_erMixMsgCodes = erMixMsgCodes;
			this.m_erTypeMsgCodes = erTypeMsgCodes;
			this.m_erSizeMsgCodes = erSizeMsgCodes;
			this.m_erDensityMsgCodes = erDensityMsgCodes;
			this.m_erLengthMsgCodes = erLengthMsgCodes;
			this.m_erCurveMsgCodes = erCurveMsgCodes;
			this.m_sizeMulMsgCodes = sizeMulMsgCodes;
			this.m_decayMsgCodes = decayMsgCodes;
			this.m_erLowDampMsgCodes = erLowDampMsgCodes;
			this.m_erHighDampMsgCodes = erHighDampMsgCodes;
			this.m_verbLowDampMsgCodes = verbLowDampMsgCodes;
			this.m_verbHighDampMsgCodes = verbHighDampMsgCodes;


			// Must be stored before Init runs on the next line, because Init reads it; calling
			// Init first would leave m_erType at 0, the readonly field's default.
			this.m_initErType = (int)initErType;

			Init();
		}

		// Sealed because it's called from the constructor.
		public sealed override void Init()
		{
			m_inputRoute[0] = FixedRoutes.SILENCE;
			m_inputRoute[1] = FixedRoutes.SILENCE;

			m_inState = false;
			m_mix = 0.3;
			m_preDelay = 0;
			m_erMix = 0.5;
			m_erType = this.m_initErType;
			m_erSize = 1f;
			m_erDensity = 1.000001f;
			m_erLength = 1f;
			m_erCurve = 1f;
			m_sizeMul = 1f;
			m_decay = 1732f;
		}

		/// <summary>
		/// Sends every parameter in one message under m_lock, so a setter cannot change a field
		/// partway through. The layout differs from the constructor and Check order, because mix
		/// and erMix are sent before preDelay; keep this order when adding fields.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage message = TxMessage.Allocate(m_initMsgCode, 128);

				message.AddInt(Num);
				message.AddBool(m_used);
				message.AddInt(m_inputRoute[0]);
				message.AddInt(m_inputRoute[1]);
				message.AddBool(m_inState);
				message.AddDouble(m_mix);
				message.AddDouble(m_erMix);
				message.AddUInt(m_preDelay);
				message.AddInt((int)m_erType);
				message.AddFloat(m_erSize);
				message.AddFloat(m_erDensity);
				message.AddFloat(m_erLength);
				message.AddFloat(m_erCurve);
				message.AddFloat(m_sizeMul);
				message.AddFloat(m_decay);
				message.AddFloat(m_erLowDamp);
				message.AddFloat(m_erHighDamp);
				message.AddFloat(m_verbLowDamp);
				message.AddFloat(m_verbHighDamp);

				connectionsForResend.SendMessage(message, false);
			}
		}

		/// <summary>
		/// Every setter below follows one pattern: store the value, then send it with its pair's
		/// Set code, both inside m_lock so the stored state and the message stream change together.
		/// There are no getters; the stored values are read only by ResendMessages and Check.
		/// </summary>
		public bool InState
		{
			set
			{
				lock (m_lock)
				{
					m_inState = value;
					SendBoolMessage(m_inStateMsgCodes.Set, m_inState);
				}
			}
		}

		public double Mix
		{
			set
			{
				lock (m_lock)
				{
					m_mix = value;
					SendDoubleMessage(m_mixMsgCodes.Set, m_mix);
				}
			}
		}

		public uint PreDelay
		{
			set
			{
				lock (m_lock)
				{
					m_preDelay = value;
					SendUIntMessage(m_preDelayMsgCodes.Set, m_preDelay);
				}
			}
		}

		public double ErMix
		{
			set
			{
				lock (m_lock)
				{
					m_erMix = value;
					SendDoubleMessage(m_erMixMsgCodes.Set, m_erMix);
				}
			}
		}

		public int ErType
		{
			set
			{
				lock (m_lock)
				{
					m_erType = (int)value;
					SendIntMessage(m_erTypeMsgCodes.Set, m_erType);
				}
			}
		}

		public float ErSize
		{
			set
			{
				lock (m_lock)
				{
					m_erSize = value;
					SendFloatMessage(m_erSizeMsgCodes.Set, m_erSize);
				}
			}
		}

		public float ErDensity
		{
			set
			{
				lock (m_lock)
				{
					m_erDensity = value;
					SendFloatMessage(m_erDensityMsgCodes.Set, m_erDensity);
				}
			}
		}

		public float ErLength
		{
			set
			{
				lock (m_lock)
				{
					m_erLength = value;
					SendFloatMessage(m_erLengthMsgCodes.Set, m_erLength);
				}
			}
		}

		public float ErCurve
		{
			set
			{
				lock (m_lock)
				{
					m_erCurve = value;
					SendFloatMessage(m_erCurveMsgCodes.Set, m_erCurve);
				}
			}
		}

		public float SizeMul
		{
			set
			{
				lock (m_lock)
				{
					m_sizeMul = value;
					SendFloatMessage(m_sizeMulMsgCodes.Set, m_sizeMul);
				}
			}
		}

		public float Decay
		{
			set
			{
				lock (m_lock)
				{
					m_decay = value;
					SendFloatMessage(m_decayMsgCodes.Set, m_decay);
				}
			}
		}

		public float ErLowDamp
		{
			set
			{
				lock (m_lock)
				{
					m_erLowDamp = value;
					SendFloatMessage(m_erLowDampMsgCodes.Set, m_erLowDamp);
				}
			}
		}

		public float ErHighDamp
		{
			set
			{
				lock (m_lock)
				{
					m_erHighDamp = value;
					SendFloatMessage(m_erHighDampMsgCodes.Set, m_erHighDamp);
				}
			}
		}

		public float VerbLowDamp
		{
			set
			{
				lock (m_lock)
				{
					m_verbLowDamp = value;
					SendFloatMessage(m_verbLowDampMsgCodes.Set, m_verbLowDamp);
				}
			}
		}

		public float VerbHighDamp
		{
			set
			{
				lock (m_lock)
				{
					m_verbHighDamp = value;
					SendFloatMessage(m_verbHighDampMsgCodes.Set, m_verbHighDamp);
				}
			}
		}

		/// <summary>
		/// Queries each parameter with its Get code and compares it with the stored value. Because
		/// &amp;&amp; stops at the first mismatch, the fields after a differing one are not
		/// queried. Both inputs use the input-route Get code, with 0 and 1 as the extra arguments.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool ok = true;
			ok = ok && CheckSIntIntInt(connection, m_inputRouteMsgCodes.Get, "Hall Reverb inputL", 0, 0, m_inputRoute[0]);
			ok = ok && CheckSIntIntInt(connection, m_inputRouteMsgCodes.Get, "Hall Reverb inputR", 1, 1, m_inputRoute[1]);
			ok = ok && CheckBool(connection, m_usedMsgCodes.Get, "Hall Reverb used", m_used);
			ok = ok && CheckBool(connection, m_inStateMsgCodes.Get, "Hall Reverb inState", m_inState);
			ok = ok && CheckDouble(connection, m_mixMsgCodes.Get, "Hall Reverb mix", m_mix);
			ok = ok && CheckUInt(connection, m_preDelayMsgCodes.Get, "Hall Reverb preDelay", m_preDelay);
			ok = ok && CheckDouble(connection, m_erMixMsgCodes.Get, "Hall Reverb erMix", m_erMix);
			ok = ok && CheckInt(connection, m_erTypeMsgCodes.Get, "Hall Reverb erType", (int)m_erType);
			ok = ok && CheckFloat(connection, m_erSizeMsgCodes.Get, "Hall Reverb erSize", m_erSize);
			ok = ok && CheckFloat(connection, m_erDensityMsgCodes.Get, "Hall Reverb erDensity", m_erDensity);
			ok = ok && CheckFloat(connection, m_erLengthMsgCodes.Get, "Hall Reverb erLength", m_erLength);
			ok = ok && CheckFloat(connection, m_erCurveMsgCodes.Get, "Hall Reverb erCurve", m_erCurve);
			ok = ok && CheckFloat(connection, m_sizeMulMsgCodes.Get, "Hall Reverb sizeMul", m_sizeMul);
			ok = ok && CheckFloat(connection, m_decayMsgCodes.Get, "Hall Reverb decay", m_decay);
			ok = ok && CheckFloat(connection, m_erLowDampMsgCodes.Get, "Hall Reverb ER low damp", m_erLowDamp);
			ok = ok && CheckFloat(connection, m_erHighDampMsgCodes.Get, "Hall Reverb ER high damp", m_erHighDamp);
			ok = ok && CheckFloat(connection, m_verbLowDampMsgCodes.Get, "Hall Reverb verb low damp", m_verbLowDamp);
			ok = ok && CheckFloat(connection, m_verbHighDampMsgCodes.Get, "Hall Reverb verb high damp", m_verbHighDamp);

			return ok;
		}
	}


	// ocls_reverbHallType_defaults

	public class ReverbHallRecordingRoomProcess : ReverbHallProcess
	{
		/// <summary>
		/// Recording room variant: codes run from 5700 to 5737 as (odd get, even set) pairs.
		/// Pre-delay is the fifth pair argument but uses the last codes, (5737, 5736).
		/// </summary>
		public ReverbHallRecordingRoomProcess(ISendsToConnections connections, int num)
			:
			base(connections, num,
				FixedRoutes.REVERB_RECORDING_ROOM_START_SLOT,
				5700,
				new GetSetMessageCodes(5703, 5702),
				new GetSetMessageCodes(5705, 5704),
				new GetSetMessageCodes(5707, 5706),
				new GetSetMessageCodes(5711, 5710),
				new GetSetMessageCodes(5737, 5736),
				new GetSetMessageCodes(5713, 5712),
				new GetSetMessageCodes(5715, 5714),
				new GetSetMessageCodes(5717, 5716),
				new GetSetMessageCodes(5719, 5718),
				new GetSetMessageCodes(5721, 5720),
				new GetSetMessageCodes(5723, 5722),
				new GetSetMessageCodes(5725, 5724),
				new GetSetMessageCodes(5727, 5726),
				new GetSetMessageCodes(5729, 5728),
				new GetSetMessageCodes(5731, 5730),
				new GetSetMessageCodes(5733, 5732),
				new GetSetMessageCodes(5735, 5734),
				ReverbHallERType.RecordingRoom)
		{
		}
	}

	/// <summary>
	/// Stadium variant: the same code layout as the recording room shifted by 100, from 5800 to
	/// 5837, with the Stadium early-reflection type.
	/// </summary>
	public class ReverbHallStadiumProcess : ReverbHallProcess
	{
		public ReverbHallStadiumProcess(ISendsToConnections connections, int num)
			:
			base(connections, num,
				FixedRoutes.REVERB_STADIUM_START_SLOT,
				5800,
				new GetSetMessageCodes(5803, 5802),
				new GetSetMessageCodes(5805, 5804),
				new GetSetMessageCodes(5807, 5806),
				new GetSetMessageCodes(5811, 5810),
				new GetSetMessageCodes(5837, 5836),
				new GetSetMessageCodes(5813, 5812),
				new GetSetMessageCodes(5815, 5814),
				new GetSetMessageCodes(5817, 5816),
				new GetSetMessageCodes(5819, 5818),
				new GetSetMessageCodes(5821, 5820),
				new GetSetMessageCodes(5823, 5822),
				new GetSetMessageCodes(5825, 5824),
				new GetSetMessageCodes(5827, 5826),
				new GetSetMessageCodes(5829, 5828),
				new GetSetMessageCodes(5831, 5830),
				new GetSetMessageCodes(5833, 5832),
				new GetSetMessageCodes(5835, 5834),
				ReverbHallERType.Stadium)
		{
		}
	}

	/// <summary>
	/// Tight variant: the same code layout shifted to 6000 to 6037, with the Tight early-reflection
	/// type.
	/// </summary>
	public class ReverbHallTightProcess : ReverbHallProcess
	{
		public ReverbHallTightProcess(ISendsToConnections connections, int num)
			:
			base(connections, num,
				FixedRoutes.REVERB_TIGHT_START_SLOT,
				6000,
				new GetSetMessageCodes(6003, 6002),
				new GetSetMessageCodes(6005, 6004),
				new GetSetMessageCodes(6007, 6006),
				new GetSetMessageCodes(6011, 6010),
				new GetSetMessageCodes(6037, 6036),
				new GetSetMessageCodes(6013, 6012),
				new GetSetMessageCodes(6015, 6014),
				new GetSetMessageCodes(6017, 6016),
				new GetSetMessageCodes(6019, 6018),
				new GetSetMessageCodes(6021, 6020),
				new GetSetMessageCodes(6023, 6022),
				new GetSetMessageCodes(6025, 6024),
				new GetSetMessageCodes(6027, 6026),
				new GetSetMessageCodes(6029, 6028),
				new GetSetMessageCodes(6031, 6030),
				new GetSetMessageCodes(6033, 6032),
				new GetSetMessageCodes(6035, 6034),
				ReverbHallERType.Tight)
		{
		}
	}

	// The mono "reverb" block.
	public sealed class ReverbProcess : MonoProcessBlock, IInOutProcess, IFormattableProcess
	{
		/// <summary>
		/// The level and filter values are held as doubles, but every message and every Check
		/// converts them to float, so both paths compare after the same rounding.
		/// </summary>
		bool m_inState;
		double m_roomSize;
		double m_dampLevel;
		double m_dryWet;
		double m_inputGain;
		double m_outputGain;
		double m_hpfFreqW0;
		double m_lpfFreqW0;
		int m_preDelay;
		/// <summary>
		/// Write and read groups both start at this block's own number in Init and can be changed
		/// separately afterwards.
		/// </summary>
		uint m_writeGroup;
		uint m_readGroup;
		uint m_formatIndex;

		/// <summary>
		/// 1406 goes to the base as the input-route code; Check reads the route back with 1407.
		/// </summary>
		public ReverbProcess(ISendsToConnections connections, Int32 reverbNum)
			: base(connections, reverbNum, 1406, FixedRoutes.REVERB_START_SLOT)
		{
			Init();
		}

		public override void Init()
		{
			// Unlike the hall and plate blocks, the mono reverb starts with inState true.
			m_inState = true;
			m_inputRoute = FixedRoutes.SILENCE;
			m_roomSize = 50.0;
			m_dampLevel = 50.0;
			m_dryWet = 0.0;
			m_inputGain = 0.0;
			m_outputGain = 0.0;
			m_hpfFreqW0 = 1.0;
			m_lpfFreqW0 = 1.0;
			m_preDelay = 0;
			// Both groups copy this block's number, e.g. block 3 starts writing and reading group
			// 3; calling Init again resets them the same way.
			m_writeGroup = (uint)Num;
			m_readGroup = (uint)Num;
			m_formatIndex = 0;
		}

		/// <summary>
		/// This layout puts the input route before m_used, the reverse of the stereo blocks, and
		/// sends the double fields as floats; keep this order when adding fields.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage message = TxMessage.Allocate(1400, 128);
				message.AddInt(Num);
				message.AddInt(m_inputRoute);
				message.AddBool(m_used);
				message.AddBool(m_inState);
				message.AddFloat((float)m_roomSize);
				message.AddFloat((float)m_dampLevel);
				message.AddFloat((float)m_dryWet);
				message.AddFloat((float)m_inputGain);
				message.AddFloat((float)m_outputGain);
				message.AddFloat((float)m_hpfFreqW0);
				message.AddFloat((float)m_lpfFreqW0);
				message.AddInt(m_preDelay);
				message.AddUInt(m_writeGroup);
				message.AddUInt(m_readGroup);
				message.AddUInt(m_formatIndex);

				connectionsForResend.SendMessage(message, false);
			}
		}

		public bool InState
		{
			set
			{
				lock (m_lock)
				{
					m_inState = value;
					SendBoolMessage(1404, m_inState);
				}
			}
		}

		public double RoomSize
		{
			set
			{
				lock (m_lock)
				{
					m_roomSize = value;
					SendFloatMessage(1408, (float)m_roomSize);
				}
			}
		}

		public double DampLevel
		{
			set
			{
				lock (m_lock)
				{
					m_dampLevel = value;
					SendFloatMessage(1410, (float)m_dampLevel);
				}
			}
		}

		public double DryWet
		{
			set
			{
				lock (m_lock)
				{
					m_dryWet = value;
					SendFloatMessage(1412, (float)m_dryWet);
				}
			}
		}

		public double InputGain
		{
			set
			{
				lock (m_lock)
				{
					m_inputGain = value;
					SendFloatMessage(1424, (float)m_inputGain);
				}
			}
		}

		public double OutputGain
		{
			set
			{
				lock (m_lock)
				{
					m_outputGain = value;
					SendFloatMessage(1426, (float)m_outputGain);
				}
			}
		}

		public double HPFFreqW0
		{
			set
			{
				lock (m_lock)
				{
					m_hpfFreqW0 = value;
					SendFloatMessage(1414, (float)m_hpfFreqW0);
				}
			}
		}

		public double LPFFreqW0
		{
			set
			{
				lock (m_lock)
				{
					m_lpfFreqW0 = value;
					SendFloatMessage(1416, (float)m_lpfFreqW0);
				}
			}
		}

		public int PreDelay
		{
			set
			{
				lock (m_lock)
				{
					m_preDelay = value;
					SendIntMessage(1418, m_preDelay);
				}
			}
		}

		public uint WriteGroup
		{
			set
			{
				lock (m_lock)
				{
					m_writeGroup = value;
					SendUIntMessage(1420, m_writeGroup);
				}
			}
		}

		public uint ReadGroup
		{
			set
			{
				lock (m_lock)
				{
					m_readGroup = value;
					SendUIntMessage(1422, m_readGroup);
				}
			}
		}

		public uint FormatIndex
		{
			set
			{
				lock (m_lock)
				{
					m_formatIndex = value;
					SendUIntMessage(1428, m_formatIndex);
				}
			}
		}

		/// <summary>
		/// Uses &amp; rather than &amp;&amp;, so every field is queried even after a mismatch and
		/// the result is false if any one differs; for example, a wrong room size still lets the
		/// gains and groups be checked.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool ok = CheckInt(connection, 1407, "reverb input route", m_inputRoute);
			ok = CheckBool(connection, 1403, "reverb m_used", m_used) & ok;
			ok = CheckBool(connection, 1405, "reverb inState", m_inState) & ok;
			ok = CheckFloat(connection, 1409, "reverb m_roomSize", (float)m_roomSize) & ok;
			ok = CheckFloat(connection, 1411, "reverb m_dampLevel", (float)m_dampLevel) & ok;
			ok = CheckFloat(connection, 1413, "reverb m_dryWet", (float)m_dryWet) & ok;
			ok = CheckFloat(connection, 1425, "reverb m_inputGain", (float)m_inputGain) & ok;
			ok = CheckFloat(connection, 1427, "reverb m_outputGain", (float)m_outputGain) & ok;
			ok = CheckFloat(connection, 1415, "reverb m_HPFFreqW0", (float)m_hpfFreqW0) & ok;
			ok = CheckFloat(connection, 1417, "reverb m_LPFFreqW0", (float)m_lpfFreqW0) & ok;
			ok = CheckInt(connection, 1419, "reverb m_preDelay", m_preDelay) & ok;
			ok = CheckUInt(connection, 1421, "reverb m_writeGroup", m_writeGroup) & ok;
			ok = CheckUInt(connection, 1423, "reverb m_readGroup", m_readGroup) & ok;
			ok = CheckUInt(connection, 1429, "reverb m_formatIndex", m_formatIndex) & ok;

			return ok;
		}
	}
}

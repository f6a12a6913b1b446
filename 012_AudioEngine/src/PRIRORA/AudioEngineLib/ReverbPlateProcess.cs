/*
 * Holds the control-side copy of one plate reverb's parameters and mirrors every change to the
 * audio engine as messages. Each setter stores its value and sends it under m_lock with an even
 * code. Check compares each stored value with what the connection reports under the odd code one
 * above it, e.g. inState is set with 4004 and checked with 4005. ResendMessages packs the whole
 * state into one 4000 message for a connection that must be brought up to date. Init sets the
 * starting values, with both inputs on silence.
 */
using System;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioEngineLib
{
	public sealed class ReverbPlateProcess : StereoProcessBlock, IInOutProcess
	{
		#region  ocl_reverbplate_defaults
		bool m_inState;
		float m_mix;
		float m_erVerbMix;
		float m_sizeMul;
		float m_decay;
		float m_diffusion;
		float m_lowDamp;
		float m_highDamp;
		float m_coeffLP;
		#endregion

		/// <summary>
		/// 4006 goes to the base as the input-route code, matching how the hall blocks pass their
		/// input-route Set code; Check reads routes back with 4007.
		/// </summary>
		public ReverbPlateProcess(ISendsToConnections connections, Int32 verbNum)
			: base(connections, verbNum, 4006, FixedRoutes.REVERB_PLATE_START_SLOT)
		{

			Init();
		}

		public override void Init()
		{
			m_inputRoute[0] = FixedRoutes.SILENCE;
			m_inputRoute[1] = FixedRoutes.SILENCE;

			m_inState = false;
			m_mix = 0.3f;
			m_erVerbMix = 0.5f;
			m_sizeMul = 1.0f;
			m_decay = 1732f;
			m_diffusion = 0.8f;
			m_lowDamp = 0.0f;
			m_highDamp = 0.0f;
			m_coeffLP = 0.469992f;
		}

		/// <summary>
		/// Builds the full-state message under m_lock, so no setter can change a field between the
		/// first and last Add. The Add order is the message layout, so keep it when adding fields.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				TxMessage message = TxMessage.Allocate(4000, 128);
				message.AddInt(Num);
				message.AddBool(m_used);
				message.AddInt(m_inputRoute[0]);
				message.AddInt(m_inputRoute[1]);
				message.AddBool(m_inState);
				message.AddFloat(m_mix);
				message.AddFloat(m_erVerbMix);
				message.AddFloat(m_sizeMul);
				message.AddFloat(m_decay);
				message.AddFloat(m_diffusion);
				message.AddFloat(m_lowDamp);
				message.AddFloat(m_highDamp);
				message.AddFloat(m_coeffLP);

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
					SendBoolMessage(4004, m_inState);
				}
			}
		}

		public float Mix
		{
			set
			{
				lock (m_lock)
				{
					m_mix = value;
					SendFloatMessage(4008, m_mix);
				}
			}
		}

		public float ErVerbMix
		{
			set
			{
				lock (m_lock)
				{
					m_erVerbMix = value;
					SendFloatMessage(4010, m_erVerbMix);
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
					SendFloatMessage(4012, m_sizeMul);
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
					SendFloatMessage(4014, m_decay);
				}
			}
		}

		public float Diffusion
		{
			set
			{
				lock (m_lock)
				{
					m_diffusion = value;
					SendFloatMessage(4016, m_diffusion);
				}
			}
		}

		public float LowDamp
		{
			set
			{
				lock (m_lock)
				{
					m_lowDamp = value;
					SendFloatMessage(4018, m_lowDamp);
				}
			}
		}

		public float HighDamp
		{
			set
			{
				lock (m_lock)
				{
					m_highDamp = value;
					SendFloatMessage(4020, m_highDamp);
				}
			}
		}

		public float CoeffLP
		{
			set
			{
				lock (m_lock)
				{
					m_coeffLP = value;
					SendFloatMessage(4022, m_coeffLP);
				}
			}
		}

		/// <summary>
		/// Checks are joined by &amp;&amp;, so the first mismatch returns false and the fields
		/// after it are not queried. Both inputs use 4007, told apart by the 0 and 1 arguments.
		/// </summary>
		public override bool Check(Connection connection)
		{
			bool ok = true;

			const string str = "Plate Reverb ";
			ok = ok && CheckSIntIntInt(connection, 4007, str + "inputL", 0, 0, m_inputRoute[0]);
			ok = ok && CheckSIntIntInt(connection, 4007, str + "inputR", 1, 1, m_inputRoute[1]);
			ok = ok && CheckBool(connection, 4003, str + "used", m_used);
			ok = ok && CheckBool(connection, 4005, str + "inState", m_inState);
			ok = ok && CheckFloat(connection, 4009, str + "mix", m_mix);
			ok = ok && CheckFloat(connection, 4011, str + "erMix", m_erVerbMix);
			ok = ok && CheckFloat(connection, 4013, str + "sizeMul", m_sizeMul);
			ok = ok && CheckFloat(connection, 4015, str + "decay", m_decay);
			ok = ok && CheckFloat(connection, 4017, str + "diffusion", m_diffusion);
			ok = ok && CheckFloat(connection, 4019, str + "low damp", m_lowDamp);
			ok = ok && CheckFloat(connection, 4021, str + "high damp", m_highDamp);
			ok = ok && CheckFloat(connection, 4023, str + "coeffLP", m_coeffLP);

			return ok;
		}
	}
}

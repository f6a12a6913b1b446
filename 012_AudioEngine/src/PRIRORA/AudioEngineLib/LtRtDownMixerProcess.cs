using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
	/// <summary>
	///     Lt Rt Down-Mixer
	/// </summary>
	public sealed class LtRtDownMixerProcess : MeteredProcessBlock, IInOutProcess
	{
		/// <summary>
		///     Number of legs on the process
		/// </summary>
		public const int NumLegs = 6;

		/// <summary>
		///     Number of meter values to read from each block
		/// </summary>
		public const int NumMeterValsPerBlock = 2;

		private bool m_inState;
		private readonly int[] m_inputRoute = new int[NumLegs];
		private readonly int[] m_componentIndices = new int[NumLegs];

		/// <summary>
		/// Two consecutive meter ids per block. For example, block 3 gets 6 and 7.
		/// </summary>
		public LtRtDownMixerProcess(ISendsToConnections connections, int num)
			: base(connections, num, new List<MeterID>
			{
				new MeterID(50, num * NumMeterValsPerBlock),
				new MeterID(50, num * NumMeterValsPerBlock + 1)
			})
		{
			Init();
		}

		public override int NumInputs => NumLegs;
		public override int NumOutputs => NumLegs;

		public override void Init()
		{
			m_inState = false;
			for (var i = 0; i < NumLegs; i++)
			{
				m_inputRoute[i] = FixedRoutes.SILENCE;
				// By default component i maps to leg i.
				m_componentIndices[i] = i;
			}
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				var msg = TxMessage.Allocate(10100, 128);
				msg.AddUInt((uint)Num);
				msg.AddBool(m_used);
				msg.AddBool(m_inState);
				msg.AddIntArray(m_inputRoute);
				msg.AddIntArray(m_componentIndices);
				connectionsForResend.SendMessage(msg, false);
			}
		}

		public override int GetInputRoute(int input)
		{
			lock (m_lock)
			{
				return m_inputRoute[input];
			}
		}

		public override void SetInputRoute(int input, int route)
		{
			lock (m_lock)
			{
				m_inputRoute[input] = route;
				SendIntIntMessage(10106, input, route);
			}
		}

		public override int GetOutputSlot(int output)
		{
			// send it straight to output
			return FixedRoutes.LT_RT_DOWNMIXER_START_SLOT + Num * NumOutputs + output;
		}

		public bool InState { get { return m_inState; } set { lock (m_lock) { m_inState = value; SendBoolMessage(10104, value); } } }

		/// <summary>
		///     Sets the leg that each format component maps to.
		/// </summary>
		public void SetFormatComponentToLeg(Leg[] formatComponentToLeg)
		{
			lock (m_lock)
			{
				for (int component = 0; component < NumLegs; component++)
				{
					// Only the first six entries are read; NoLeg is stored as -1.
					m_componentIndices[component] = (int)formatComponentToLeg[component];
				}

				SendIntArrayMessage(10108, m_componentIndices);
			}
		}

		/// <summary>
		///     Sanity check
		/// </summary>
		public override bool Check(Connection connection)
		{
			// The component indices are not compared against the engine.
			bool result = CheckBool(connection, 10103, "Lt Rt Down-Mixer used", m_used);
			result = CheckBool(connection, 10105, "Lt Rt Down-Mixer inState", m_inState) && result;
			for (int i = 0; i < NumInputs; ++i)
			{
				result = CheckSIntIntInt(connection, 10107, "Lt Rt Down-Mixer inputRoute " + i, i, i, m_inputRoute[i]) && result;
			}
			return result;
		}

		/// <summary>
		///     Leg idents for identifying the leg at format index. Can also be used to configure the output patching by
		///     identifying the route at leg index.
		/// </summary>
		public enum Leg
		{
			NoLeg = -1,

			LeftLeftTotal,
			RightRightTotal,
			Centre,
			Lfe,
			LeftSurround,
			RightSurround
		};
	}
}

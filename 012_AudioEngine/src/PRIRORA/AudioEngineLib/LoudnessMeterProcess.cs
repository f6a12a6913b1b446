using System;
using System.Collections.Generic;
using System.Linq;
using AudioEngine;

namespace PRIRORA.AudioEngineLib
{
	/// <summary>
	///     A C# Wrapper for the DSP Loudness Meter Process
	/// </summary>
	public sealed class LoudnessMeterProcess : MeteredProcessBlock, IInOutProcess, IRunningState,
		IGraphableProcessBlock
	{
		public const int NumLegs = 6;

		public const float HistogramMeterNoValue = -1f;

		/// <summary>
		/// Indexed by leg 0 to 5; routes and gains are not range-checked, so an out-of-range index
		/// throws.
		/// </summary>
		private readonly int[] m_inputRoute = new int[NumLegs];
		private readonly float[] m_formatGains = new float[NumLegs];
		private float m_liRelativeThreshold;
		private float m_lraRelativeThreshold;
		private bool m_isRunning;
		private IReadOnlyList<MeterGraphID> m_meterGraphIDList;

		/// <summary>
		///     The number of control values to store historical values for, e.g. for meter histograms.
		/// </summary>
		private const int NumHistoryValues = 120;

		/// <summary>
		///     Constructor
		/// </summary>
		public LoudnessMeterProcess(ISendsToConnections connections, int blockNum)
			: base(connections, blockNum, CreateMeterIDs(blockNum))
		{
			// One history graph with 120 values per block.
			MeterGraphIDList = new[] { new MeterGraphID(37, blockNum, NumHistoryValues, 0) };

			Init();
		}

		private static readonly int NumMeteredValues = Enum.GetNames(typeof(MeteredValue)).Length;

		/// <summary>
		/// Each block takes one contiguous run of meter ids, one per MeteredValue. For example,
		/// block 2 gets ids 18 to 26 for the 9 values.
		/// </summary>
		private static List<MeterID> CreateMeterIDs(int nameToken)
		{
			return Enumerable.Range(nameToken * NumMeteredValues, NumMeteredValues)
				.Select(p => new MeterID(36, p))
				.ToList();
		}

		/// <summary>
		///     The list of available meter graphs.
		/// </summary>
		public IReadOnlyList<MeterGraphID> MeterGraphIDList
		{
			get { return m_meterGraphIDList; }
			private set { m_meterGraphIDList = value; }
		}

		// 6 inputs and outputs
		public override int NumInputs => NumLegs;
		public override int NumOutputs => NumLegs;

		/// <summary>
		///     Initialisation.
		/// </summary>
		public override void Init()
		{
			for (var i = 0; i < 6; ++i)
			{
				m_inputRoute[i] = FixedRoutes.SILENCE;
				// Gains reset to 0; the running flag is not reset here.
				m_formatGains[i] = 0;
			}
			m_liRelativeThreshold = -10.0f;
			m_lraRelativeThreshold = -20.0f;
		}

		/// <summary>
		///     Resend the messages.
		/// </summary>
		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			lock (m_lock)
			{
				var msg = TxMessage.Allocate(8400, 128);
				msg.AddUInt((uint)Num);
				msg.AddBool(m_used);
				msg.AddIntArray(m_inputRoute);
				msg.AddFloatArray(m_formatGains);
				msg.AddFloat(m_liRelativeThreshold);
				msg.AddFloat(m_lraRelativeThreshold);
				connectionsForResend.SendMessage(msg, false);
			}

			// The trigger is sent after the lock is released, so a meter that was running starts
			// again once its state has been restored.
			if (IsRunning)
			{
				Trigger(DspTrigger.Start);
			}
		}

		/// <summary>
		///     Sets the input routings.
		/// </summary>
		/// <param name="input"> The input number. </param>
		/// <param name="route"> The new route. </param>
		public override void SetInputRoute(int input, int route)
		{
			lock (m_lock)
			{
				m_inputRoute[input] = route;
				SendIntIntMessage(8404, input, m_inputRoute[input]);
			}
		}

		/// <summary>
		///     This is the input route on a per channel basis. So this is the input route for the input channel that you're on.
		/// </summary>
		/// <param name="input"> The input channel on the combo of this </param>
		/// <returns> The signal route that is patched into the channel that corresponds to input param. </returns>
		public override int GetInputRoute(int input)
		{
			lock (m_lock)
			{
				return m_inputRoute[input];
			}
		}

		/// <summary>
		///     Gets the DSP Slot ID of the input/output that the signal will be or has been routed to/from.
		/// </summary>
		/// <param name="output"> The output/input channel number. </param>
		/// <returns> The Dsp Slot ID of the input/output. </returns>
		public override int GetOutputSlot(int output)
		{
			// Six slots per block. For example, block 2 output 3 gives start slot + 12 + 3.
			return FixedRoutes.LOUDNESS_METER_START_SLOT + NumLegs * Num + output;
		}

		/// <summary>
		///     Controls the in-state. Do not use this function.
		/// </summary>
		public bool InState
		{
			// Always reports true and ignores writes.
			get { return true; }
			set { }
		}

		/// <summary>
		///     The integrated loudness relative threshold.
		/// </summary>
		public float LiRelativeThreshold
		{
			get { return m_liRelativeThreshold; }
			set { lock (m_lock) { m_liRelativeThreshold = value; SendFloatMessage(8408, m_liRelativeThreshold); } }
		}

		/// <summary>
		///     The loudness range relative threshold.
		/// </summary>
		public float LraRelativeThreshold
		{
			get { return m_lraRelativeThreshold; }
			set { lock (m_lock) { m_lraRelativeThreshold = value; SendFloatMessage(8410, m_lraRelativeThreshold); } }
		}

		/// <summary>
		///     Set per format leg gains.
		/// </summary>
		public void SetFormatGains(float[] formatGains)
		{
			lock (m_lock)
			{
				// Only the first six entries are copied; a shorter array throws.
				for (int leg = 0; leg < NumLegs; leg++)
				{
					m_formatGains[leg] = formatGains[leg];
				}

				SendFloatArrayMessage(8406, m_formatGains);
			}
		}

		/// <summary>
		///     Sends a trigger command to the DSP.
		/// </summary>
		public void Trigger(DspTrigger trigger)
		{
			SendMessage(trigger.ToDspCommand());
		}

		#region Client-Server

		bool IRunningState.IsRunning
		{
			// Setting the same value again is ignored, so handlers fire only on a real change.
			set
			{
				if (m_isRunning == value) return;

				m_isRunning = value;
				// The delegate is copied first so an unsubscribe between the test and the call
				// cannot leave a null to invoke.
				Action handler = IsRunningChanged;
				if (handler != null) handler();
			}
		}

		/// <summary>
		///     Whether the DSP Loudness Meter timer is running.
		/// </summary>
		public bool IsRunning => m_isRunning;

		/// <summary>
		///     Event that is fired when the <see cref="IsRunning"/> property changes.
		/// </summary>
		/// <remarks> This is raised from the background thread of the DSP connection. </remarks>
		public event Action IsRunningChanged;

		#endregion
		#region Check

		/// <summary>
		///     Sanity check.
		/// </summary>
		public override bool Check(Connection connection)
		{
			// Uses &= so every leg is checked and each mismatch can be seen, rather than stopping
			// at the first.
			bool result = CheckBool(connection, 8403, "Loudness Meter used", m_used);
			for (int i = 0; i < NumLegs; ++i)
			{
				result &= CheckSIntIntInt(connection, 8405, "Loudness Meter inputRoute " + i, i, i, m_inputRoute[i]);
				result &= CheckSIntIntFloat(connection, 8407, "Loudness Meter formatGain " + i, i, i, m_formatGains[i]);
			}
			result &= CheckFloat(connection, 8409, "Loudness Meter LI rel thresh", m_liRelativeThreshold);
			result &= CheckFloat(connection, 8411, "Loudness Meter LRA rel thresh", m_lraRelativeThreshold);
			return result;
		}

		#endregion

		/// <summary>
		/// The order defines the meter index returned by ToMeterIndex and the offsets used in
		/// CreateMeterIDs.
		/// </summary>
		public enum MeteredValue
		{
			MomentaryPower,
			ShortTermPower,
			PeakMomentaryPower,
			PeakShortTermPower,
			IntegratedPower,
			LoudnessRange,
			LoudnessRangeMin,
			LoudnessRangeMax,
			RunningSamples,
		}

		/// <summary>
		///     Enum for commands to the Dsp.
		/// </summary>
		public enum DspTrigger
		{
			/// <summary> Begin operating </summary>
			Start,
			/// <summary> End operating </summary>
			Stop,
			/// <summary> Reset accumulated values </summary>
			Reset,
		};
	}
}

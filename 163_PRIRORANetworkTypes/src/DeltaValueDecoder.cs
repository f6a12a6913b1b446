using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// This is a simple class that decodes dual directional relative delta 
	/// values into scaled values. This is currently supported by Live Parameter Delta Messages and 
	/// AEQ Value Change Messages.
	/// </summary>
	public class DeltaValueDecoder
	{
		/// <summary>
		/// The value is in milliseconds, compared against Environment.TickCount differences.
		/// </summary>
		private const int SmallDeltaTimeout = 2000;	// assume ticks are always > 0

		private readonly int m_targetNominalFullScaleDelta;
		private readonly int m_targetMinDelta;
		private double m_pendingDeltaFraction;
		private int m_lastDeltaTickCount;

		public DeltaValueDecoder(int targetNominalFullScaleDelta, int targetMinDelta = 1)
		{
			m_targetNominalFullScaleDelta = targetNominalFullScaleDelta;
			m_targetMinDelta = targetMinDelta;
			m_pendingDeltaFraction = 0.0;
		}

		public int ProcessDeltaValue(DeltaValueEventArgs deltaValueEventArgs)
		{

			int currentTickCount = Environment.TickCount;
			// TickCount wraps roughly every 24.9 days. The subtraction wraps with it, so ordinary
			// gaps stay correct.
			int timeSinceLastChange = currentTickCount - m_lastDeltaTickCount;
			m_lastDeltaTickCount = currentTickCount;

			// If more than 'timeout' milliseconds passed with no new delta values, 
			// assume user is applying sporadic deltas,  	
			// so discard any pending delta up to that point.
			if (timeSinceLastChange < 0 || timeSinceLastChange > SmallDeltaTimeout)
			{
				m_pendingDeltaFraction = 0.0;
			}

			// The field is passed by ref so the remainder survives to the next event on this
			// decoder. Each input should have its own decoder.
			return deltaValueEventArgs.GetAntiAliasedScaledDeltaAndAccumulate(m_targetNominalFullScaleDelta,
																				m_targetMinDelta,
																				ref m_pendingDeltaFraction);
		}
	}
}

using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    #region Delta Value Args

	/// <summary>
	/// This class represents a change in a delta value.
	/// delta means hybrid absolute / relative, e.g. can cater to the special case of changing between 
	/// relative and absolute modes on the same (hardware) hardware knob or slider (e.g on LSM).
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class DeltaValueEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		private readonly int m_deltaValue;

		[DataMember]
		[ProtoMember(2)]
		private readonly int m_nominalFullScaleDeltaValue;

		[DataMember]
		[ProtoMember(3)]
		private readonly int m_minDeltaValue;
		
		public DeltaValueEventArgs()
		{
		}

		/// <summary>
		/// Delta 0 is allowed. Any other delta must be at least minDeltaValue in magnitude, and
		/// both scales must be positive, since they are later used as divisors.
		/// </summary>
		public DeltaValueEventArgs(int deltaValue, int nominalFullScaleDelta, int minDeltaValue)
			: base()
		{
			PriroraAssert.Assert(nominalFullScaleDelta > 0, "DeltaAssignerArgs: nominalFullScaleDelta <= 0");
			PriroraAssert.Assert(minDeltaValue > 0, "DeltaAssignerArgs: minDeltaValue <= 0");
			PriroraAssert.Assert(deltaValue == 0 || Math.Abs(deltaValue) >= minDeltaValue, "DeltaAssignerArgs: invalid deltaValue");

			m_deltaValue = deltaValue;
			m_nominalFullScaleDeltaValue = nominalFullScaleDelta;
			m_minDeltaValue = minDeltaValue;
		}

	    /// <summary>
	    /// SurfaceId is set after the main constructor has checked the values.
	    /// </summary>
	    public DeltaValueEventArgs(int deltaValue, int nominalFullScaleDelta, int minDeltaValue, short surfaceId)
		    : this (deltaValue, nominalFullScaleDelta, minDeltaValue)
	    {
		    SurfaceId = surfaceId;
	    }

	    public int DeltaValue => m_deltaValue;

		public int NominalFullScaleDeltaValue => m_nominalFullScaleDeltaValue;

		public int MinDeltaValue => m_minDeltaValue;

		/// <summary>
		/// Returns DeltaValue as a (signed) fraction range by NominalFullScaleDeltaValue.
		/// 
		/// e.g. in Duration, if we have a full scale of 20000, it would return 0.5 for a DeltaValue of 10000
		///      most freq-based parameters will have a full scale of 1, so DeltaVal <= 1.0
		/// </summary>
		/// <returns></returns>
		public double GetDeltaFraction()
		{
			// For example, 10000 over 20000 gives 0.5. The sign of the delta is kept.
			return (double) DeltaValue / NominalFullScaleDeltaValue; 
		}

		/// <summary>
		/// Returns the delta scaled to the targetNominalFullScale, and decimated to anti-alias the
		/// resulting scaled delta (so no rounding errors arise due to decreasing the resolution of the delta 
		/// by attempting to scale it)
		/// </summary>
		/// <param name="targetNominalFullScaleDelta"></param>
		/// <param name="targetMinDelta"></param>
		/// <returns></returns>
		public double GetAntiAliasedScaledDelta(int targetNominalFullScaleDelta, int targetMinDelta)
		{
			PriroraAssert.Assert(targetNominalFullScaleDelta > 0);
			PriroraAssert.Assert(targetMinDelta > 0);

			// Normalise onto the same range
			double normalisedDelta = (double)DeltaValue / MinDeltaValue;
			double normalisedFullScale = (double)NominalFullScaleDeltaValue / MinDeltaValue;
			double normalisedTargetFullScale = (double)targetNominalFullScaleDelta / targetMinDelta;
	
			// For example, a source of 20000 full scale with min 10 gives 2000 steps, and a target
			// of 100 with min 1 gives 100 steps, so the multiplier is 0.05.
			double rescaleMultiplier = normalisedTargetFullScale / normalisedFullScale;

			PriroraAssert.Assert(rescaleMultiplier > 0);

			// Anti alias - round to the nearest integer value to nearest rate divisor to minimise rounding error while keeping it monotonic
			double antiAliasedRescaleMultiplier;
			// The multiplier is snapped to a whole number, or to a whole-number reciprocal, so
			// equal input steps always give equal output, which keeps it monotonic. In the example
			// above 0.05 stays 1/20, and 0.3 becomes 1/3.
			if (rescaleMultiplier > 1.0)
				antiAliasedRescaleMultiplier = Math.Round(rescaleMultiplier);
			else
				antiAliasedRescaleMultiplier = 1 / Math.Round(1 / rescaleMultiplier);

			// Converting back from steps to target units gives a multiple of targetMinDelta when
			// the multiplier is a whole number.
			return normalisedDelta * antiAliasedRescaleMultiplier * targetMinDelta;
		}

		/// <summary>
		/// Returns the delta scaled to the targetNominalFullScale, and anti-aliased to decrease rounding errors
		/// in the returned value.
		/// 
		/// If deltaRemainder is passed in, this will be evaluated as the remainder after the lower resolution target sensitivity is applied
		/// (effectively the truncated anti aliased rescaled value).
		/// </summary>
		/// <param name="targetNominalFullScaleDelta"></param>
		/// <param name="targetMinDelta"></param>
		/// <param name="deltaRemainder"></param>
		/// <returns></returns>
		public int GetAntiAliasedScaledDelta(int targetNominalFullScaleDelta, int targetMinDelta, out double deltaRemainder)
		{
			double antiAliasedScaledDelta = GetAntiAliasedScaledDelta(targetNominalFullScaleDelta, targetMinDelta);

			try
			{
				// The tiny factor stops values like 2.9999999999 from truncating to 2. Truncation
				// moves toward zero, so negative deltas leave a negative remainder.
				double truncatedAntiAliasedScaledDelta = (Math.Truncate((antiAliasedScaledDelta / targetMinDelta) * 1.0000000001) * targetMinDelta);
				deltaRemainder = antiAliasedScaledDelta - truncatedAntiAliasedScaledDelta;
				// Convert.ToInt32 throws OverflowException outside the int range, which is caught
				// below.
				return Convert.ToInt32(truncatedAntiAliasedScaledDelta);
			}
			catch (OverflowException)
			{
				PriroraAssert.Assert(false, "GetAntiAliasedScaledDelta: OverflowException converting delta " + antiAliasedScaledDelta.ToString());

				// On overflow the delta and its remainder are both dropped.
				deltaRemainder = 0;
				return 0;
			}
		}

		/// <summary>
		/// Used to replace code that called GetAntiAliasedScaledDelta with self-managed delta remainders.
		/// Prevents drift between the value being remote controlled and the one displayed on screen.
		/// </summary>
		/// <param name="targetNominalFullScaleDelta"></param>
		/// <param name="targetMinDelta"></param>
		/// <param name="pendingScaledDeltaFraction">The current pending fractional change, to optionally add a delta of 1 to</param>
		/// <returns></returns>
		public int GetAntiAliasedScaledDeltaAndAccumulate(int targetNominalFullScaleDelta, int targetMinDelta, ref double pendingScaledDeltaFraction)
		{
			// Get the new scaled delta fraction from this change
			double scaledDeltaRemainder;
			// Carrying the remainder across calls means that slow turns which each round to zero
			// still add up over time.
			int scaledDelta = GetAntiAliasedScaledDelta(targetNominalFullScaleDelta, targetMinDelta, out scaledDeltaRemainder);

			// Then add it to any existing delta fraction
			pendingScaledDeltaFraction += scaledDeltaRemainder;

			// Then back out any integers that resulted and add them to the scaled delta, which we'll return
			int scaledDeltaFractionInt = Convert.ToInt32(Math.Truncate((pendingScaledDeltaFraction / targetMinDelta) * 1.0000000001) * targetMinDelta);
			int outputScaledDelta = scaledDelta + scaledDeltaFractionInt;
			// What is left stays below one targetMinDelta in magnitude and keeps the sign of the
			// accumulated motion.
			pendingScaledDeltaFraction -= scaledDeltaFractionInt; // subtract resulting number from delta fraction

			// Return output scaled delta, with the delta fraction always remaing <= target min delta
			return outputScaledDelta;
		}

		public override string ToString()
		{
			return base.ToString() + string.Format("{0} (full {1}, min {2})",  DeltaValue, NominalFullScaleDeltaValue, MinDeltaValue);
		}

		public bool Equals(DeltaValueEventArgs other)
		{
			if (other == null)
			{
				return false;
			}
			if (other.GetType() != GetType())
			{
				return false;
			}
			// Only the three delta fields are compared and base state is ignored, which matches
			// GetHashCode.
			return m_deltaValue.Equals(other.DeltaValue) && m_nominalFullScaleDeltaValue.Equals(other.NominalFullScaleDeltaValue) && m_minDeltaValue.Equals(other.MinDeltaValue);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this))
			{
				return true;
			}
			return Equals(obj as DeltaValueEventArgs);
		}

		public override int GetHashCode()
		{
			return m_deltaValue ^ m_nominalFullScaleDeltaValue ^ m_minDeltaValue;
		}
	}
	#endregion
}

/*
 * Describes a relative move as an integer delta, measured against the sender's nominal full-scale
 * delta and smallest step, and converts it to a receiver's scale. The conversion rounds the ratio
 * between the two step counts to a whole multiple or fraction. It then truncates the result toward
 * zero in target steps and can hand the leftover to a running fraction that later calls add back.
 */
using System;
using PRIRORA.UtilsLib;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DeltaValueEventArgs : ValueEventArgs
    {
        #region Instance Fields

        [DataMember]
        [ProtoMember(1)]
        private readonly int m_deltaValue;

        [DataMember]
        [ProtoMember(2)]
        private readonly int m_nominalFullScaleDeltaValue;

        [DataMember]
        [ProtoMember(3)]
        private readonly int m_minDeltaValue;

        #endregion


        #region Instance Properties

        public int DeltaValue { get { return m_deltaValue; } }

        public int NominalFullScaleDeltaValue { get { return m_nominalFullScaleDeltaValue; } }

        public int MinDeltaValue { get { return m_minDeltaValue; } }

        #endregion


        #region Construction

        public DeltaValueEventArgs() {}


        /// <summary>
        /// Asserts that both scales are positive and that a nonzero delta is at least one minimum
        /// step in size; for example, a delta of 1 with a minimum of 2 fails.
        /// </summary>
        public DeltaValueEventArgs(int deltaValue, int nominalFullScaleDelta, int minDeltaValue)
        {
            PriroraAssert.Assert( nominalFullScaleDelta > 0, "DeltaAssignerArgs: nominalFullScaleDelta <= 0" );
            PriroraAssert.Assert( minDeltaValue > 0, "DeltaAssignerArgs: minDeltaValue <= 0" );

            PriroraAssert.Assert( deltaValue == 0 || Math.Abs( deltaValue ) >= minDeltaValue,
                             "DeltaAssignerArgs: invalid deltaValue" );

            m_deltaValue = deltaValue;
            m_nominalFullScaleDeltaValue = nominalFullScaleDelta;
            m_minDeltaValue = minDeltaValue;
        }


        public DeltaValueEventArgs(int deltaValue, int nominalFullScaleDelta, int minDeltaValue, short surfaceId) : this(
            deltaValue, nominalFullScaleDelta, minDeltaValue)
        {
            SurfaceId = surfaceId;
        }

        #endregion


        #region Instance Methods

        public double GetDeltaFraction()
        {
            return (double) DeltaValue/NominalFullScaleDeltaValue;
        }


        public double GetAntiAliasedScaledDelta(int targetNominalFullScaleDelta, int targetMinDelta)
        {
            PriroraAssert.Assert( targetNominalFullScaleDelta > 0 );
            PriroraAssert.Assert( targetMinDelta > 0 );

            // Measures the delta and both ranges in minimum steps, so the ratio compares step
            // counts rather than raw units.
            double sourceMinDeltaFraction = (double) DeltaValue/MinDeltaValue;
            double sourceDeltaRangeMinDeltas = (double) NominalFullScaleDeltaValue/MinDeltaValue;
            double targetDeltaRangeMinDeltas = (double) targetNominalFullScaleDelta/targetMinDelta;
            double ratio = targetDeltaRangeMinDeltas/sourceDeltaRangeMinDeltas;

            PriroraAssert.Assert( ratio > 0.0 );

            double roundedScalarRatio;

            // Rounding to a whole multiple or a whole divisor makes every source step map to the
            // same fixed amount on the target. Example: a delta of 3 on range 100, step 1, against
            // target range 1000, step 1, gives ratio 10 and result 30. Target range 300 against
            // source range 1000 gives 0.3; 1/0.3 rounds to 3, so a delta of 9 becomes 3.
            if( ratio > 1.0 )
                roundedScalarRatio = Math.Round( ratio );
            else
                roundedScalarRatio = (double) 1/ Math.Round( (double) 1/ratio );

            return sourceMinDeltaFraction*roundedScalarRatio*targetMinDelta;
        }


        public int GetAntiAliasedScaledDelta(int targetNominalFullScaleDelta, int targetMinDelta, out double deltaRemainder)
        {
            double delta = GetAntiAliasedScaledDelta( targetNominalFullScaleDelta, targetMinDelta );

            // always round toward 0
            try
            {
                // Multiplying by 1 + 1e-10 lifts quotients such as 2.9999999999 to 3 before
                // truncation. Example: delta 7.5 with step 2 gives 3.75, which truncates to 3, so
                // 6 is returned and 1.5 is left over; -7.5 gives -6 and -1.5.
                double roundedDelta = Math.Truncate( (delta/targetMinDelta)*(1.0 + 1e-10)) * targetMinDelta;
                deltaRemainder = delta - roundedDelta;

                // Convert.ToInt32 throws OverflowException when the rounded delta is outside the
                // int range; that case asserts and returns 0 with no remainder.
                return Convert.ToInt32(roundedDelta);
            }
            catch (OverflowException)
            {
                PriroraAssert.Assert( false, "GetAntiAliasedScaledDelta: OverflowException converting delta " + delta.ToString() );
                deltaRemainder = 0.0;
                return 0;
            }
        }


        public int GetAntiAliasedScaledDeltaAndAccumulate(int targetNominalFullScaleDelta, int targetMinDelta, ref double pendingScaledDeltaFraction)
        {
            double deltaRemainder;
            int deltaToUse = GetAntiAliasedScaledDelta( targetNominalFullScaleDelta, targetMinDelta, out deltaRemainder );

            // The leftover is added before rounding, so whole steps that have built up are
            // released in this call.
            pendingScaledDeltaFraction += deltaRemainder;

            // always round toward 0
            int roundedPendingDelta = Convert.ToInt32(Math.Truncate((pendingScaledDeltaFraction/targetMinDelta)*(1.0 + 1e-10) )*targetMinDelta);

            int result = deltaToUse + roundedPendingDelta;

            // Only the released whole steps leave the fraction, which keeps it under one step in
            // size. Example with 7.5 and step 2 on each call: the first call returns 6 with 1.5
            // pending, and the second sees 3.0, releases 2 and returns 8 with 1.0 pending.
            pendingScaledDeltaFraction -= roundedPendingDelta;

            return result;
        }


        public override string ToString()
        {
            return base.ToString() + string.Format("{0} (full {1}, min {2})", DeltaValue, NominalFullScaleDeltaValue, MinDeltaValue);
        }

        /// <summary>
        /// Compares the exact runtime type and all three integers; SurfaceId plays no part in
        /// equality here.
        /// </summary>
        public bool Equals(DeltaValueEventArgs other)
        {
            if( other == null )
                return false;

            if( other.GetType() != GetType() )
                return false;

            if( !m_deltaValue.Equals ( other.DeltaValue ) )
                return false;

            if( !m_nominalFullScaleDeltaValue.Equals ( other.NominalFullScaleDeltaValue ) )
                return false;

            if( !m_minDeltaValue.Equals ( other.MinDeltaValue ) )
                return false;

            return true;
        }


        public override bool Equals( object obj )
        {
            if( obj == this )
                return true;
            return Equals( obj as DeltaValueEventArgs );
        }


        public override int GetHashCode()
        {
            return m_deltaValue ^ m_nominalFullScaleDeltaValue ^ m_minDeltaValue;
        }

        #endregion
    }
}

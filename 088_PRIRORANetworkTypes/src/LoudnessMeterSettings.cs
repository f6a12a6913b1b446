/*
 * Defines loudness meter display settings sent as a value event, plus conversions between the
 * scale-max enum and its integer form. The settings object can be changed through public setters,
 * so it reports itself as not immutable. Its equality and hash code cover all eight serialized
 * properties. The label helpers build unit strings from the description text of the units style.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public static class LoudnessMeterSettingsExtensions
    {
        /// <summary>
        /// Only Plus9 maps to 9; any other enum value maps to 18.
        /// </summary>
        public static int ToInt(this LoudnessMeterScaleMax maxEnum)
            => maxEnum == LoudnessMeterScaleMax.Plus9 ? 9 : 18;

        /// <summary>
        /// Only exactly 9 maps to Plus9. Any other integer, such as 12 or 0, falls back to Plus18,
        /// so the values 9 and 18 round-trip through ToInt.
        /// </summary>
        public static LoudnessMeterScaleMax ToLoudnessMeterScaleMax(this int intValue)
            => intValue == 9 ? LoudnessMeterScaleMax.Plus9 : LoudnessMeterScaleMax.Plus18;
    }

    [ProtoContract]
    [DataContract]
    public sealed class LoudnessMeterSettingsValueEventArgs : ValueEventArgs
    {
        public LoudnessMeterSettingsValueEventArgs() : base()
        {
        }

        public override bool CanBeConsideredImmutable => false;

        [ProtoMember(1)]
        [DataMember]
        public LoudnessDisplayMode DisplayMode { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public LoudnessUnitsStyle UnitsStyle { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public double AbsoluteTarget { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public double RelativeTargetVariance { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public int ScaleMinRelativeToTarget { get; set; }

        [ProtoMember(6)]
        [DataMember]
        public int ScaleMaxRelativeToTarget { get; set; }

        [ProtoMember(7)]
        [DataMember]
        public double LiRelativeThreshold { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public double LraRelativeThreshold { get; set; }

        /// <summary>
        /// Prefixes "L" to the units description, and appends "FS" only in Absolute
        /// mode.
        /// </summary>
        public string GetLoudnessUnitsLabel()
        {
            return "L" + UnitsStyle.ToDescription() + (DisplayMode == LoudnessDisplayMode.Absolute ? "FS" : "");
        }

        public string GetLoudnessRangeUnitsLabel()
        {
            // Unlike GetLoudnessUnitsLabel, this never appends FS, whatever the display mode.
            return "L" + UnitsStyle.ToDescription();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // && binds tighter than ||, so this reads as: the same reference, or a
            // LoudnessMeterSettingsValueEventArgs whose fields all match. The class is sealed, so
            // the is test already means an exact type match.
            return ReferenceEquals(this, obj) || obj is LoudnessMeterSettingsValueEventArgs && Equals((LoudnessMeterSettingsValueEventArgs) obj);
        }

        private bool Equals(LoudnessMeterSettingsValueEventArgs other)
        {
            // double.Equals treats two NaN values as equal, so settings holding NaN thresholds or
            // targets can still compare equal.
            return UnitsStyle == other.UnitsStyle
                   && AbsoluteTarget.Equals(other.AbsoluteTarget)
                   && RelativeTargetVariance.Equals(other.RelativeTargetVariance)
                   && ScaleMinRelativeToTarget == other.ScaleMinRelativeToTarget
                   && ScaleMaxRelativeToTarget == other.ScaleMaxRelativeToTarget
                   && DisplayMode == other.DisplayMode
                   && LiRelativeThreshold.Equals(other.LiRelativeThreshold)
                   && LraRelativeThreshold.Equals(other.LraRelativeThreshold);
        }

        public override int GetHashCode()
        {
            // Folds in the same eight properties that Equals compares; overflow wraps silently.
            unchecked
            {
                var hashCode = (int) UnitsStyle;
                hashCode = (hashCode * 397) ^ AbsoluteTarget.GetHashCode();
                hashCode = (hashCode * 397) ^ RelativeTargetVariance.GetHashCode();
                hashCode = (hashCode * 397) ^ ScaleMinRelativeToTarget;
                hashCode = (hashCode * 397) ^ ScaleMaxRelativeToTarget;
                hashCode = (hashCode * 397) ^ (int) DisplayMode;
                hashCode = (hashCode * 397) ^ LiRelativeThreshold.GetHashCode();
                hashCode = (hashCode * 397) ^ LraRelativeThreshold.GetHashCode();
                return hashCode;
            }
        }
    }
}

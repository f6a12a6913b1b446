/*
 * Carries loudness meter settings as an event-argument value that both DataContract and protobuf
 * can serialize, with protobuf member numbers 1 to 8. It builds the unit labels from the units
 * style and display mode. It also defines value equality over all eight properties, with a hash
 * code that matches it.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
  [DataContract]
  [ProtoContract]
  public sealed class LoudnessMeterSettingsValueEventArgs : ValueEventArgs
  {
    [DataMember]
    [ProtoMember( 1 )]
    public LoudnessDisplayMode DisplayMode { get; set; }

    [DataMember]
    [ProtoMember( 2 )]
    public LoudnessUnitsStyle UnitsStyle { get; set; }

    [DataMember]
    [ProtoMember( 3 )]
    public double AbsoluteTarget { get; set; }

    [DataMember]
    [ProtoMember( 4 )]
    public double RelativeTargetVariance { get; set; }

    [DataMember]
    [ProtoMember( 5 )]
    public int ScaleMinRelativeToTarget { get; set; }

    [DataMember]
    [ProtoMember( 6 )]
    public int ScaleMaxRelativeToTarget { get; set; }

    [DataMember]
    [ProtoMember( 7 )]
    public double LiRelativeThreshold { get; set; }

    [DataMember]
    [ProtoMember( 8 )]
    public double LraRelativeThreshold { get; set; }

    /// <inheritdoc />
    public LoudnessMeterSettingsValueEventArgs()
    {
    }

    public string GetLoudnessUnitsLabel()
    {
      // The label is "L", then the units style's description, then "FS" only in AbsoluteFsMode;
      // every other display mode adds nothing.
      string label = string.Format( "L{0}{1}", UnitsStyle.ToDescription(), DisplayMode == LoudnessDisplayMode.AbsoluteFsMode ? "FS" : "" );
      return label;
    }

    public string GetLoudnessRangeUnitsLabel()
    {
      // The range label leaves out the "FS" suffix whatever the display mode is.
      string label = string.Format( "L{0}", UnitsStyle.ToDescription() );
      return label;
    }

    public override bool Equals( object obj )
    {
      if( ReferenceEquals( null, obj ) )
        return false;
      if( ReferenceEquals( this, obj ) )
        return true;
      // The pattern match returns false for any other type, so the private overload below never
      // gets null.
      return obj is LoudnessMeterSettingsValueEventArgs args && Equals( args );
    }

    private bool Equals( LoudnessMeterSettingsValueEventArgs other )
    {
      // The doubles are compared with double.Equals rather than ==, so two NaN values count as
      // equal, which keeps equality consistent with the hash codes.
      if( UnitsStyle == other.UnitsStyle && AbsoluteTarget.Equals( other.AbsoluteTarget ) && RelativeTargetVariance.Equals( other.RelativeTargetVariance ) && ScaleMinRelativeToTarget == other.ScaleMinRelativeToTarget && ScaleMaxRelativeToTarget == other.ScaleMaxRelativeToTarget && DisplayMode == other.DisplayMode &&
          LiRelativeThreshold.Equals( other.LiRelativeThreshold ) && LraRelativeThreshold.Equals( other.LraRelativeThreshold ) )
      {
        return true;
      }
      return false;
    }

    public override int GetHashCode()
    {
      // unchecked lets the multiplications by 397 wrap on overflow instead of throwing. Each step
      // mixes in one more property, so field order affects the result. Every property Equals
      // compares feeds the hash, so equal objects always give equal hashes.
      unchecked
      {
        int hashCode = (int)UnitsStyle;
        hashCode = (hashCode*397) ^ AbsoluteTarget.GetHashCode();
        hashCode = (hashCode*397) ^ RelativeTargetVariance.GetHashCode();
        hashCode = (hashCode*397) ^ ScaleMinRelativeToTarget;
        hashCode = (hashCode*397) ^ ScaleMaxRelativeToTarget;
        hashCode = (hashCode*397) ^ (int)DisplayMode;
        hashCode = (hashCode*397) ^ LiRelativeThreshold.GetHashCode();
        hashCode = (hashCode*397) ^ LraRelativeThreshold.GetHashCode();
        return hashCode;
      }
    }
  }
}

/*
 * Carries EQ curve data as event arguments. The prepare args hold a suggested dB range and a
 * frequency range, each as two floats. The value args hold the curve's dB response as a read-only
 * list of floats.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Runtime.Serialization;



namespace PRIRORA.NetworkTypes
{
  /// <summary>
  ///   Used to prepare client to receive a given number of plot points.
  ///
  ///   The PrepareCommand instance will have EventArgs of this type.
  /// </summary>
  [DataContract] [ProtoContract]
  public class EQCurveDataPrepareEventArgs : PrepareEventArgs
  {
    /// <summary>
    /// All four range values start at 0, so a default instance describes a zero-width range until
    /// the sender sets them.
    /// </summary>
    public EQCurveDataPrepareEventArgs()
    {
      SuggestedMinDb = 0.0f;
      SuggestedMaxDb = 0.0f;
      MinFrequency = 0.0f;
      MaxFrequency = 0.0f;
    }

    [DataMember]
    [ProtoMember(1)]
    public float SuggestedMinDb { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public float SuggestedMaxDb { get; set; }

    [DataMember]
    [ProtoMember(3)]
    public float MinFrequency { get; set; }

    [DataMember]
    [ProtoMember(4)]
    public float MaxFrequency { get; set; }


    public override string ToString()
    {
      // The base text is followed by each value formatted with float.ToString(), which uses the
      // current culture, so the decimal separator can differ between machines.
      return base.ToString()
             + " Min Freq=" + MinFrequency.ToString()
             + " Max Freq=" + MaxFrequency.ToString()
             + " Min dB=" + SuggestedMinDb.ToString()
             + " Max dB=" + SuggestedMaxDb.ToString();
    }
  }

  [DataContract]
  [ProtoContract]
  public class EQCurveDataValueEventArgs : ValueEventArgs
  {
    public EQCurveDataValueEventArgs()
    {
      DbResponsePlotPoints = new List<float>();
    }

    /// <summary>
    /// The caller's array is stored itself, not copied, so later writes to that array show through
    /// DbResponsePlotPoints.
    /// </summary>
    public EQCurveDataValueEventArgs(float[] dbResponsePlotPoints)
    {
      DbResponsePlotPoints = dbResponsePlotPoints;
    }

    /// <summary>
    /// The setter is private, so the list can only come from a constructor or the serialiser.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public IReadOnlyList<float> DbResponsePlotPoints { get; private set; }
  }
}

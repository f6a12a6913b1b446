/*
 * Carries one cue's crossfade and transition progress values for the DataContract and protobuf-net
 * serializers, with three private fields exposed only through read-only properties.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
  [DataContract]
  [ProtoContract]
  public class CueNavigatorCrossfadeTransitionProgressValueEventArgs : AutomationDisplayValueEventArgs {

    [DataMember]
    [ProtoMember(1)]
    private int m_uniqueId;

    [DataMember]
    [ProtoMember(2)]
    private double m_crossfadeProgress;

    [DataMember]
    [ProtoMember(3)]
    private double m_transitionProgress;

    /// <summary>
    /// Only this constructor sets the values. The parameterless one leaves the id at 0 and both
    /// progress values at 0.0 until a serializer fills the fields.
    /// </summary>
    public CueNavigatorCrossfadeTransitionProgressValueEventArgs(int uniqueId, double crossfadeProgress, double transitionProgress) {
      m_uniqueId = uniqueId;
      m_crossfadeProgress = crossfadeProgress;
      m_transitionProgress = transitionProgress;
    }

    public CueNavigatorCrossfadeTransitionProgressValueEventArgs() { }

    public int UniqueId {
      get {
        return m_uniqueId;
      }
    }

    public double CrossfadeProgress {
      get {
        return m_crossfadeProgress;
      }
    }

    public double TransitionProgress {
      get {
        return m_transitionProgress;
      }
    }
  }
}

/*
 * Destination settings payload that adds a regularity value, an integer and an inversion flag to
 * the base settings, sent as protobuf tags 1 to 3 and as data members. Both constructors pass
 * ModuleCreationType.Unknown to the base and differ only in whether an isEnabled flag is supplied.
 * The parameterless constructor leaves all three fields at their defaults for deserializers to
 * fill.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes.EventManagement.Display;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class AfvEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private readonly AssignerRegularity m_regularity;

    [DataMember]
    [ProtoMember(2)]
    private readonly int m_regular;

    [DataMember]
    [ProtoMember(3)]
    private bool m_inverted;

    /// <summary>
    /// Constant string for this subclass, distinct from the value the Cue settings subclass
    /// returns.
    /// </summary>
    public override string SettingsClassName => "AfvEventDestinationSettings";
    public AssignerRegularity Regularity => m_regularity;
    public int Regular => m_regular;
    public bool Inverted => m_inverted;

    public AfvEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId, bool state, AssignerRegularity regularity, int regular, bool inverted) : base(eventRoutingId, destinationRoutingId, state, ModuleCreationType.Unknown)
    {
      this.m_regularity = regularity;
      this.m_regular = regular;
      this.m_inverted = inverted;
    }

    public AfvEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId, bool isEnabled, bool state, AssignerRegularity regularity, int regular, bool inverted) : base(eventRoutingId, destinationRoutingId, isEnabled, state, ModuleCreationType.Unknown)
    {
      this.m_regularity = regularity;
      this.m_regular = regular;
      this.m_inverted = inverted;
    }

    public AfvEventDestinationSettingsValueEventArgs() : base() { }
  }
}

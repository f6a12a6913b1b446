/*
 * Settings message for a user-key tally event destination that adds a target event routing id to
 * the base ids. The id lives in a private serialised field, so only the constructor or
 * deserialisation sets it.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class UserKeyTallyEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int m_targetEventRoutingId;

    /// <summary>
    /// The module creation type is always passed as Unknown; callers cannot choose it.
    /// </summary>
    public UserKeyTallyEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId, int targetEventRoutingId)
      : base(eventRoutingId, destinationRoutingId, ModuleCreationType.Unknown)
    {
      m_targetEventRoutingId = targetEventRoutingId;
    }

    public UserKeyTallyEventDestinationSettingsValueEventArgs()
    {
    }

    public override string SettingsClassName
    {
      get { return "UserKeyTallyEventDestinationSettings"; }
    }

    public int TargetEventRoutingId
    {
      get { return m_targetEventRoutingId; }
    }    
  }

}

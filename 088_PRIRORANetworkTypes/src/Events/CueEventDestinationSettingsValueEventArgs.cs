/*
 * Destination settings payload naming a cue by its unique id plus an input action index, sent as
 * tags 1 and 2 inside this subtype's own nested message. As in the Afv settings, each constructor
 * fixes ModuleCreationType.Unknown for the base, and the two differ only by the optional isEnabled
 * argument.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class CueEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int m_cueUniqueId;

    [DataMember]
    [ProtoMember(2)]
    private int m_inputActionIndex;

    /// <summary>
    /// Constant identifier for this subclass; changing it changes what every reader of
    /// SettingsClassName sees for cue settings.
    /// </summary>
    public override string SettingsClassName => "CueEventDestinationSettings";
    public int CueUniqueId => m_cueUniqueId;
    public int InputActionIndex => m_inputActionIndex;

    public CueEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId, bool state, int cueUniqueId, int inputActionIndex) : base(eventRoutingId, destinationRoutingId, state, ModuleCreationType.Unknown)
    {
      this.m_cueUniqueId = cueUniqueId;
      this.m_inputActionIndex = inputActionIndex;
    }

    public CueEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId, bool isEnabled, bool state, int cueUniqueId, int inputActionIndex) : base(eventRoutingId, destinationRoutingId, isEnabled, state, ModuleCreationType.Unknown)
    {
      this.m_cueUniqueId = cueUniqueId;
      this.m_inputActionIndex = inputActionIndex;
    }

    public CueEventDestinationSettingsValueEventArgs() : base() { }
  }
}

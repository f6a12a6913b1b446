/*
 * Source command that adds a settings object, sent as protobuf tag 1, to the inherited event and
 * source ids; the constructor stores the reference without a null check.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class ConfigureEventSourceValueEventArgs : EventSourceCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private EventSourceSettingsValueEventArgs m_settings;

    public EventSourceSettingsValueEventArgs Settings { get => m_settings; }

    public ConfigureEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId, EventSourceSettingsValueEventArgs settings) : base(eventUniqueId, sourceUniqueId)
    {
      this.m_settings = settings;
    }

    public ConfigureEventSourceValueEventArgs() : base() { }
  }
}

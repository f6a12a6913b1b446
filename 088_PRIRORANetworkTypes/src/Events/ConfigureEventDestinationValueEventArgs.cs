/*
 * Destination command that pairs the inherited event and destination ids with a settings object;
 * the field is typed as the base settings class, so it can hold the Afv or Cue variant, and null
 * is not rejected.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class ConfigureEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private EventDestinationSettingsValueEventArgs m_settings;

    public EventDestinationSettingsValueEventArgs Settings { get => m_settings; }

    public ConfigureEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId, EventDestinationSettingsValueEventArgs settings) : base(eventUniqueId, destinationUniqueId)
    {
      this.m_settings = settings;
    }

    public ConfigureEventDestinationValueEventArgs() : base() { }
  }
}

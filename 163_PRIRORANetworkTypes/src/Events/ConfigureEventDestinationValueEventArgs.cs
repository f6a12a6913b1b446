#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Targets one destination of one event. The event id and destination id come from the base
  /// class, and this class adds the settings as field 1.
  /// </summary>
  [ProtoContract]
  [DataContract]
  public class ConfigureEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
  {
    /// <summary>
    /// Field 1 here is separate from the base class's numbering. Renumbering it breaks the wire
    /// format.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    private EventDestinationSettingsValueEventArgs m_settings;

    /// <summary>
    /// Creates a new configure event destination value event.
    /// </summary>
    /// <param name="eventUniqueId">The event unique id.</param>
    /// <param name="destinationUniqueId">The destination unique id.</param>
    /// <param name="settings">The setting for the destination.</param>
    public ConfigureEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId,
      EventDestinationSettingsValueEventArgs settings) : base(eventUniqueId, destinationUniqueId)
    {
      m_settings = settings;
    }

    /// <summary>
    /// Lets the serializers create an instance. Settings stays null until a value is read in.
    /// </summary>
    public ConfigureEventDestinationValueEventArgs()
    {
    }

    #region Public Properties

    public EventDestinationSettingsValueEventArgs Settings
    {
      get { return m_settings; }
    }

    #endregion Public Properties
  }
}

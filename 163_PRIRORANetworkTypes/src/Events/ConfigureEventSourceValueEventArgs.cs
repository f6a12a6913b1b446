#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Targets one source of one event. The event id and source id come from the base class, and this
  /// class adds the settings as field 1.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class ConfigureEventSourceValueEventArgs : EventSourceCmdValueEventArgs
  {
    /// <summary>
    /// Field 1 here is separate from the base class's numbering. Renumbering it breaks the wire
    /// format.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    private EventSourceSettingsValueEventArgs m_settings;

    /// <summary>
    /// Creates a new configure event source value event.
    /// </summary>
    /// <param name="eventUniqueId">The unique id of the event the source belongs to.</param>
    /// <param name="sourceUniqueId">The source unique id to target.</param>
    /// <param name="settings">The settings for the source.</param>
    public ConfigureEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId,
      EventSourceSettingsValueEventArgs settings) : base(eventUniqueId, sourceUniqueId)
    {
      m_settings = settings;
    }

    /// <summary>
    /// Lets the serializers create an instance. Settings stays null until a value is read in.
    /// </summary>
    public ConfigureEventSourceValueEventArgs()
    {
    }

    #region Public Properties

    public EventSourceSettingsValueEventArgs Settings
    {
      get { return m_settings; }
    }

    #endregion Public Properties
  }
}

#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Sends only the source event's id. The id of the copy is not part of this message.
  /// </summary>
  [ProtoContract]
  [DataContract]
  public class DuplicateEventValueEventArgs : EventCmdValueEventArgs
  {
    /// <summary>
    /// Create a new event command value event.
    /// </summary>
    /// <param name="eventUniqueId">The unique id of the event.</param>
    public DuplicateEventValueEventArgs(int eventUniqueId) : base(eventUniqueId)
    {
    }

    /// <summary>
    /// Lets the serializers create an instance before they fill the fields.
    /// </summary>
    public DuplicateEventValueEventArgs()
    {
    }
  }
}

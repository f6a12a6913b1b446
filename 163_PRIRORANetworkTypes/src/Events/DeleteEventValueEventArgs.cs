#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Deletes the whole event. Only the event id is sent.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class DeleteEventValueEventArgs : EventCmdValueEventArgs
  {
    /// <summary>
    /// Create a new event command value event.
    /// </summary>
    /// <param name="eventUniqueId">The unique id of the event.</param>
    public DeleteEventValueEventArgs(int eventUniqueId) : base(eventUniqueId)
    {
    }

    /// <summary>
    /// Lets the serializers create an instance before they fill the fields.
    /// </summary>
    public DeleteEventValueEventArgs()
    {
    }
  }
}

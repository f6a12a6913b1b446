#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Both ids are needed, because a destination id is matched within the event it belongs to.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class DeleteEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
  {
    /// <summary>
    /// Create a new event command value event.
    /// </summary>
    /// <param name="eventUniqueId">The unique id of the event.</param>
    /// <param name="destinationUniqueId">The unique id of the destination.</param>
    public DeleteEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId) : base(eventUniqueId,
      destinationUniqueId)
    {
    }

    /// <summary>
    /// Lets the serializers create an instance before they fill the fields.
    /// </summary>
    public DeleteEventDestinationValueEventArgs()
    {
    }
  }
}

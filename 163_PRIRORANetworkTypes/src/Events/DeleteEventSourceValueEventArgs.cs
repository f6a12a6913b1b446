#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Both ids are needed, because a source id is matched within the event it belongs to.
  /// </summary>
  [ProtoContract]
  [DataContract]
  public class DeleteEventSourceValueEventArgs : EventSourceCmdValueEventArgs
  {
    /// <summary>
    /// Create a new event command value event.
    /// </summary>
    /// <param name="eventUniqueId">The unique id of the event.</param>
    /// <param name="sourceUniqueId">The uniqur id of the source.</param>
    public DeleteEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId) : base(eventUniqueId, sourceUniqueId)
    {
    }

    /// <summary>
    /// Lets the serializers create an instance before they fill the fields.
    /// </summary>
    public DeleteEventSourceValueEventArgs()
    {
    }
  }
}

#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.Events
{
  /// <summary>
  /// Carries only the event id from the base class. The destination to add is not part of this
  /// message.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class AddEventDestinationValueEventArgs : EventCmdValueEventArgs
  {
    /// <summary>
    /// Create a new event command value event.
    /// </summary>
    /// <param name="uniqueId">The unique id of the event.</param>
    public AddEventDestinationValueEventArgs(int uniqueId) : base(uniqueId)
    {
    }

    /// <summary>
    /// Lets the serializers create an instance before they fill the fields.
    /// </summary>
    public AddEventDestinationValueEventArgs()
    {
    }
  }
}

/*
 * Single-id command whose type alone separates it from the delete command, which carries identical
 * data; its tag is 111.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class DuplicateEventValueEventArgs : EventCmdValueEventArgs
  {
    public DuplicateEventValueEventArgs(int eventUniqueId) : base(eventUniqueId)
    {
    }

    public DuplicateEventValueEventArgs() : base() { }
  }
}

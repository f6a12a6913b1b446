/*
 * Base for commands that act on several events at once, holding their ids as an int array sent as
 * protobuf tag 1.
 */
using ProtoBuf;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  [ProtoInclude(100, typeof(DuplicateEventListValueEventArgs))]
  [ProtoInclude(101, typeof(DeleteEventListValueEventArgs))]
  [ProtoInclude(102, typeof(SetEventListEnabledValueEventArgs))]
  [KnownType(typeof(DuplicateEventListValueEventArgs))]
  [KnownType(typeof(DeleteEventListValueEventArgs))]
  [KnownType(typeof(SetEventListEnabledValueEventArgs))]
  public class EventListCmdValueEventArgs : ValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int[] m_uniqueIds;

    public override bool CanBeConsideredImmutable { get => false; }

    public ReadOnlyCollection<int> UniqueIds
    {
      // Builds a new read-only view on each get; it blocks writes through the view but reflects
      // the array itself.
      get => new ReadOnlyCollection<int>(m_uniqueIds);
    }

    public EventListCmdValueEventArgs(int[] uniqueIds)
    {
      // Copying keeps later changes to the caller's array out of this payload; a null argument
      // throws here.
      m_uniqueIds = (int[])uniqueIds.Clone();
    }

    public EventListCmdValueEventArgs() : base()
    {
      // Starts empty so UniqueIds has an array to wrap when no ids are decoded.
      m_uniqueIds = Array.Empty<int>();
    }
  }
}

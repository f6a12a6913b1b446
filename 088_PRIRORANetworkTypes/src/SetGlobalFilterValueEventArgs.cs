/*
 * Sends a global snapshot filter change for one regularity and section, wrapped in a
 * FilterUpdateItem with no regular number. Two subclasses add a store flag or a recall flag.
 * ProtoInclude tags 100 and 101 and the KnownType attributes let the protobuf and DataContract
 * serializers write and rebuild the concrete subclass through a base-typed reference.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
  [DataContract]
  [ProtoContract]
  [ProtoInclude(100, typeof(SetGlobalStoreValueEventArgs))]
  [ProtoInclude(101, typeof(SetGlobalRecallValueEventArgs))]
  [KnownType(typeof(SetGlobalStoreValueEventArgs))]
  [KnownType(typeof(SetGlobalRecallValueEventArgs))]
  public class SetGlobalFilterValueEventArgs : ValueEventArgs {
    [DataMember]
    [ProtoMember(1)]
    private FilterUpdateItem m_updateItem;
    /// <summary>
    /// Reads through m_updateItem, which the parameterless constructor leaves null. These getters
    /// throw NullReferenceException unless the item was set by the other constructor or by
    /// deserialization.
    /// </summary>
    public AssignerRegularity Regularity {
      get { return m_updateItem.Regularity; }
    }
    public AutoSection Section {
      get { return m_updateItem.Section; }
    }

    public SetGlobalFilterValueEventArgs(AssignerRegularity regularity, AutoSection section) {
      m_updateItem = new FilterUpdateItem(null, regularity, section);
    }

    public SetGlobalFilterValueEventArgs() { }
  }

  [DataContract]
  [ProtoContract]
  public class SetGlobalStoreValueEventArgs : SetGlobalFilterValueEventArgs {
    /// <summary>
    /// protobuf-net keeps each subclass's members in a nested message under its ProtoInclude tag,
    /// so tag 1 here does not collide with the base class's tag 1.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    private bool m_store;

    public SetGlobalStoreValueEventArgs(AssignerRegularity regularity, AutoSection section, bool store) : base(regularity, section) {
      m_store = store;
    }

    public SetGlobalStoreValueEventArgs() { }

    public bool Store {
      get { return m_store; }
    }
  }

  [DataContract]
  [ProtoContract]
  public class SetGlobalRecallValueEventArgs : SetGlobalFilterValueEventArgs {
    [DataMember]
    [ProtoMember(1)]
    private bool m_recall;

    public SetGlobalRecallValueEventArgs(AssignerRegularity regularity, AutoSection section, bool recall) : base(regularity, section) {
      m_recall = recall;
    }

    public SetGlobalRecallValueEventArgs() { }

    public bool Recall {
      get { return m_recall; }
    }
  }
}

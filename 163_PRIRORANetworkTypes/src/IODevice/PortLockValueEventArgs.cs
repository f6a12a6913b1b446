/*
 * Event argument that carries a single port lock value, serialized under both data contract and
 * protobuf field 1.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.IODevice
{
  [DataContract]
  [ProtoContract]
  public class PortLockValueEventArgs : ValueEventArgs
  {
    #region Constructors
    public PortLockValueEventArgs(PortLock portLock)
    {
      m_portLock = portLock;
    }

    /// <summary>
    /// Status stays null when this constructor is used, until a serializer fills the field.
    /// </summary>
    public PortLockValueEventArgs()
    {
      m_portLock = null;
    }
    #endregion //Constructors

    #region Methods and Properties

    [DataMember]
    [ProtoMember(1)]
    private readonly PortLock m_portLock;

    public PortLock Status
    {
      get { return m_portLock; }
    }

    #endregion //Methods
  }
}

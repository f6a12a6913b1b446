/*
 * Event argument that carries a single redundancy value, serialized under both data contract and
 * protobuf field 1.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.IODevice
{
  [ProtoContract]
  [DataContract]
  public class RedundancyValueEventArgs : ValueEventArgs
  {
    #region Constructors
    public RedundancyValueEventArgs(Redundancy redundancy)
    {
      m_redundancy = redundancy;
    }

    public RedundancyValueEventArgs()
    {
      m_redundancy = null;
    }
    #endregion // Constructors    

    #region Methods and Properties

    [DataMember]
    [ProtoMember(1)]
    private readonly Redundancy m_redundancy;

    public Redundancy Redundancy { get { return m_redundancy; } }

    /// <summary>
    /// Appends the redundancy's text to the base text, with a space between them.
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + " " + Redundancy.ToString();
    }

    #endregion // Methods 
  }
}

/*
 * Records a plugin moving from one strip position to another as a serializable event argument. The
 * values are kept in private serialized fields, exposed read-only and not range-checked.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
  [DataContract,ProtoContract]
  public class PluginPositionChangeValueEventArgs : ValueEventArgs
  {
    [DataMember,ProtoMember(1)]
    private int m_sourceStripPos;

    [DataMember,ProtoMember(2)]
    private int m_destStripPos;

    public PluginPositionChangeValueEventArgs(int sourceStripPos, int destStripPos)
    {
      m_sourceStripPos = sourceStripPos;
      m_destStripPos = destStripPos;
    }

    /// <summary>
    /// The parameterless form leaves both positions at 0.
    /// </summary>
    public PluginPositionChangeValueEventArgs()
    {
    }

    public int SourceStripPosition
    {
      get { return m_sourceStripPos; }
    }

    public int DestinationStripPosition
    {
      get { return m_destStripPos; }
    }

    public override string ToString()
    {
      return $"Source {SourceStripPosition} Dest {DestinationStripPosition}";
    }
  }
}

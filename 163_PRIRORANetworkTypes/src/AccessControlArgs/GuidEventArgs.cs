/*
 * Wraps a single Guid as a message that both WCF data contracts and protobuf can serialise, under
 * protobuf tag 1.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.AccessControlArgs
{
  [DataContract]
  [ProtoContract]
  public class GuidEventArgs : ValueEventArgs
  {
    #region Construction
    public GuidEventArgs(Guid guid)
    {
      Guid = guid;
    }

    public GuidEventArgs()
    {
    }
    #endregion

    [DataMember]
    [ProtoMember(1)]
    public Guid Guid { get; set; }
  }
}

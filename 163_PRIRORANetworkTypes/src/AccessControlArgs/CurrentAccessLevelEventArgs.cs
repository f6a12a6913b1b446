/*
 * Carries an access-level message with an FppIndex integer and a GUID, serialisable through both
 * WCF data contracts and protobuf.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.AccessControlArgs;

namespace PRIRORA.NetworkTypes.AccessControlArgs
{
  [DataContract]
  [ProtoContract]
  public class CurrentAccessLevelEventArgs : ValueEventArgs
  {
    #region Construction
    public CurrentAccessLevelEventArgs(int fppIndex, Guid guid)
    {
      FppIndex = fppIndex;
      // The GUID is stored wrapped in a GuidEventArgs, so protobuf member 2 is that nested message
      // rather than a bare Guid.
      Guid = new GuidEventArgs(guid);
    }

    public CurrentAccessLevelEventArgs()
    {
    }
    #endregion

    [DataMember]
    [ProtoMember(1)]
    public int FppIndex { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public GuidEventArgs Guid { get; set; }
  }
}

/*
 * Declares a message type with no fields, so it signals only by its type.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.AccessControlArgs
{
  [DataContract]
  [ProtoContract]
  public class GetCurrentAccessLevelDescriptorsEventArgs : ValueEventArgs
  {
    public GetCurrentAccessLevelDescriptorsEventArgs() { }
  }
}

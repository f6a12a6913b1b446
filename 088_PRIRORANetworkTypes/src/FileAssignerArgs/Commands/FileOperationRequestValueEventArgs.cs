/*
 * Wraps one file operation request, declared as the abstract base type so either registered
 * subtype can be sent as tag 1; the parameterless constructor leaves Request null.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  [DataContract]
  [ProtoContract]
  public class FileOperationRequestValueEventArgs : ValueEventArgs
  {
    public FileOperationRequestValueEventArgs() { }

    public FileOperationRequestValueEventArgs(FileOperationRequest request)
    {
      Request = request;
    }

    [ProtoMember(1)]
    [DataMember]
    public FileOperationRequest Request { get; private set; }
  }
}

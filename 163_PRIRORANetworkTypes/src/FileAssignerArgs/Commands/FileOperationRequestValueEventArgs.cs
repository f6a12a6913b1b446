/*
 * Event argument carrying one file operation request for DataContract or protobuf serialization.
 */
#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  [DataContract]
  [ProtoContract]
  public class FileOperationRequestValueEventArgs : ValueEventArgs
  {
    public FileOperationRequestValueEventArgs()
    {
    }

    public FileOperationRequestValueEventArgs(FileOperationRequest request)
    {
      Request = request;
    }

    /// <summary>
    /// Typed as the abstract base, so the concrete subclass travels through the base's registered
    /// subtype tags.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public FileOperationRequest Request { get; private set; }
  }
}

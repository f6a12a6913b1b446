/*
 * Abstract base for file operation request messages, serialized polymorphically as one of two
 * concrete subclasses.
 */
#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  /// <summary>
  /// Protobuf subtype tags 100 and 101 identify the subclass on the wire.
  /// </summary>
  [DataContract]
  [ProtoContract]
  //keep sync with req class names
  [KnownType(typeof(GenericFileOperationRequest))]
  [ProtoInclude(100, typeof(GenericFileOperationRequest))]
  [KnownType(typeof(SettingsFileOperationRequest))]
  [ProtoInclude(101, typeof(SettingsFileOperationRequest))]
  public abstract class FileOperationRequest
  {
    protected FileOperationRequest()
    {
    }
  }
}

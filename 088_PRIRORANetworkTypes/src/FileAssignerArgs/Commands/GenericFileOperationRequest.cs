using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  /// <summary>
  /// A free-form file operation described by an operation name and up to two string parameters.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class GenericFileOperationRequest : FileOperationRequest
  {
    /// <summary>
    /// Needed by both serializers to build the object before filling its fields.
    /// </summary>
    public GenericFileOperationRequest() { }

    /// <summary>
    /// The file operation that was performed, e.g."create", "delete", "copy", "rename"
    /// </summary>
    [ProtoMember(1)]
    [DataMember]
    public string OperationStr { get; set; }

    /// <summary>
    /// The first parameter of the file operation, e.g. the name of the file that was created / deleted / copied / renamed
    /// </summary>
    [ProtoMember(2)]
    [DataMember]
    public string FirstParameter { get; set; }

    /// <summary>
    /// The second parameter of the file operation, e.g. the target file for the file that was copied / renamed
    /// </summary>
    [ProtoMember(3)]
    [DataMember]
    public string SecondParameter { get; set; }
  }
}

/*
 * Request variant that carries an operation and two parameters as free-form strings, none of them
 * checked here.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  [DataContract]
  [ProtoContract]
  public class GenericFileOperationRequest : FileOperationRequest
  {
    public GenericFileOperationRequest()
    {
    }

    /// <summary>
    /// Protobuf field numbers 1 to 3 fix the wire layout, and renumbering them breaks decoding of
    /// existing data.
    /// </summary>
    [ProtoMember(1)]
    [DataMember]
    public string OperationStr { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public string FirstParameter { get; set; }

    [ProtoMember(3)]
    [DataMember]
    public string SecondParameter { get; set; }
  }
}

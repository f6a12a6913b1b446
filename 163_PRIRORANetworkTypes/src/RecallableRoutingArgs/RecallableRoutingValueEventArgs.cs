/*
 * Carries one recallable-routing command with a file path and a string argument. The setters are
 * private, so values come only from the constructor or deserialisation.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.RecallableRoutingArgs
{
  /// <summary>
  /// Protobuf stores these as their integer values, so reordering members changes what existing
  /// data decodes to.
  /// </summary>
  public enum RecallableRoutingCommand
  {
    Load,
    Save,
    SaveAs,
    SetNotes
  }

  [DataContract]
  [ProtoContract]
  public class RecallableRoutingValueEventArgs : ValueEventArgs
  {
    public RecallableRoutingValueEventArgs()
    { }
    public RecallableRoutingValueEventArgs(RecallableRoutingCommand command, string filePath, string argument)
    {
      RecallableRoutingCmd = command;
      PathArgument = filePath;
      StringArgument = argument;
    }

    [DataMember]
    [ProtoMember(1)]
    public RecallableRoutingCommand RecallableRoutingCmd { get; private set; }

    [DataMember]
    [ProtoMember(2)]
    public string PathArgument { get; private set; }

    [DataMember]
    [ProtoMember(3)]
    public string StringArgument { get; private set; }
  }
}

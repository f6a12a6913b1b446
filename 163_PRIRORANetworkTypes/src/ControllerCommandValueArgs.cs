/*
 * Pairs a client connection's data with a command, an assigner regularity and an integer Regular;
 * protobuf tags 1 to 3 hold Command, Regularity and Regular.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
  [DataContract]
  [ProtoContract]
  public class ControllerCommandValueArgs : ConnectionDataValueEventArgs
  {
    /// <summary>
    /// Being private, this parameterless constructor can be reached only from inside the class or
    /// by a serialiser that uses private constructors.
    /// </summary>
    private ControllerCommandValueArgs()
    {
    }

    public ControllerCommandValueArgs( ClientConnectionData connectionData, AssignerRegularity regularity, int regular, ClientConnectionCommand command )
      : base( connectionData )
    {
      Regularity = regularity;
      Regular    = regular;
      Command    = command;
    }

    [DataMember]
    [ProtoMember(1)]
    public ClientConnectionCommand Command { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public AssignerRegularity Regularity { get; set; }

    [DataMember]
    [ProtoMember(3)]
    public int Regular { get; set; }
  }
}

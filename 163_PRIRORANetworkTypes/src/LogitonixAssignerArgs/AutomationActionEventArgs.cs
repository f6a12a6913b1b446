/*
 * Carries a single AutomationActionType as an event argument that both the DataContract serializer
 * and protobuf-net can serialize, and formats it for logging through ToString.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
  [DataContract,ProtoContract]
  public class AutomationActionEventArgs : ValueEventArgs
  {
    public AutomationActionEventArgs()
    {
    }

    public AutomationActionEventArgs(AutomationActionType actionType)
    {
      ActionType = actionType;
    }

    [DataMember,ProtoMember(1)]
    public AutomationActionType ActionType { get; set; }

    public override string ToString()
    {
      return $"Automation Action [AutomationActionType {ActionType}]";
    }
  }
}

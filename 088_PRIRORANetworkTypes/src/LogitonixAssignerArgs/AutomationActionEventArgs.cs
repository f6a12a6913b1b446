/*
 * Carries a single AutomationActionType as a serializable event argument for DataContract and
 * protobuf; the parameterless constructor leaves ActionType at its enum default for deserializers.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class AutomationActionEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		public AutomationActionType ActionType { get; set; }

		public AutomationActionEventArgs()
		{
		}

		public AutomationActionEventArgs(AutomationActionType actionType)
		{
			ActionType = actionType;
		}

		public override string ToString()
		{
			return $"Automation Action [AutomationActionType {ActionType}]";
		}
	}
}

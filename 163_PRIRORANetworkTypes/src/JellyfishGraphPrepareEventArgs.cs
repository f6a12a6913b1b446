/*
 * Describes a jellyfish graph as a list of nodes, each pairing a leg number, label, display angle,
 * component type and meter entry, and is serialized through both protobuf-net tags and
 * DataContract. Clone copies the base part and then rebuilds the node list from per-node clones,
 * so the copy's list can be changed without touching the original.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class JellyfishGraphPrepareEventArgs : PrepareEventArgs
	{
		public JellyfishGraphPrepareEventArgs()
		{
			NodeInfoList = new List<NodeInfo>();
		}

		[ProtoMember(1)]
		[DataMember]
		public List<NodeInfo> NodeInfoList { get; private set; }

		public int NumNodes
		{
			get
			{
				// NodeInfoList can be replaced only by serialization, but a null list still
				// reports zero nodes instead of throwing.
				return NodeInfoList != null ? NodeInfoList.Count : 0;
			}
		}

		public override object Clone()
		{
			var clone = base.Clone() as JellyfishGraphPrepareEventArgs;

			// deep copy
			clone.NodeInfoList = new List<NodeInfo>(NumNodes);
			if (NodeInfoList != null)
				NodeInfoList.ForEach((item) => clone.NodeInfoList.Add((NodeInfo)item.Clone()));

			return clone;
		}

		[DataContract]
		[ProtoContract]
		public class NodeInfo : ICloneable
		{
			public NodeInfo()
			{
			}

			[ProtoMember(1)]
			[DataMember]
			public int LegNum { get; set; }

			[ProtoMember(2)]
			[DataMember]
			public string Label { get; set; }

			[ProtoMember(3)]
			[DataMember]
			public double DisplayAngle { get; set; }

			[ProtoMember(4)]
			[DataMember]
			public FormatComponentType ComponentType { get; set; }

			[ProtoMember(5)]
			[DataMember]
			public MeterEntry MeterEntry { get; set; }

			public object Clone()
			{
				return this.MemberwiseClone();
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as NodeInfo);
			}

			protected bool Equals(NodeInfo other)
			{
				if (other == null) return false;
				if (ReferenceEquals(other, this)) return true;
				// The runtime types must match exactly, so an instance of a derived class never
				// equals a plain NodeInfo with identical fields.
				if (other.GetType() != this.GetType()) return false;

				return LegNum == other.LegNum
					&& string.Equals(Label, other.Label, StringComparison.Ordinal)
					&& DisplayAngle.Equals(other.DisplayAngle)
					&& ComponentType == other.ComponentType
					&& MeterEntry.Equals(other.MeterEntry);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Combines the same five fields that Equals compares, so equal nodes hash
					// alike; a null Label contributes zero.
					int hashCode = LegNum;
					hashCode = (hashCode * 397) ^ (Label != null ? Label.GetHashCode() : 0);
					hashCode = (hashCode * 397) ^ DisplayAngle.GetHashCode();
					hashCode = (hashCode * 397) ^ (int)ComponentType;
					hashCode = (hashCode * 397) ^ MeterEntry.GetHashCode();
					return hashCode;
				}
			}
		}
	}
}

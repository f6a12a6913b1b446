/*
 * Describes the nodes of a jellyfish graph for the prepare step. Each NodeInfo gives a leg number,
 * a label, a display angle, a component type and a meter entry, serialized under protobuf tags 1
 * to 5. Clone takes the base copy and then gives it a fresh list of cloned nodes, so editing the
 * copy's list or its nodes leaves the source untouched.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ProtoBuf;

    [ProtoContract]
    [DataContract]
    public class JellyfishGraphPrepareEventArgs : PrepareEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        public List<NodeInfo> NodeInfoList { get; private set; }

        /// <summary>
        /// Accepts a null list and counts it as zero nodes.
        /// </summary>
        public int NumNodes => NodeInfoList?.Count ?? 0;

        public JellyfishGraphPrepareEventArgs()
        {
            NodeInfoList = new List<NodeInfo>();
        }

        public override object Clone()
        {
            var clone = base.Clone() as JellyfishGraphPrepareEventArgs;

            // Gives the clone its own list, sized from NumNodes; a null source list yields an
            // empty list in the clone rather than null.
            clone.NodeInfoList = new List<NodeInfo>(NumNodes);
            NodeInfoList?.ForEach(item => clone.NodeInfoList.Add((NodeInfo)item.Clone()));

            return clone;
        }

        [ProtoContract]
        [DataContract]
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
                // A field-by-field copy is enough here: MeterEntry is a struct and is copied by
                // value, and the Label string is immutable.
                return MemberwiseClone();
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as NodeInfo);
            }

            protected bool Equals(NodeInfo other)
            {
                if (other == null) return false;
                if (ReferenceEquals(other, this)) return true;
                // An instance of a derived type never equals a plain NodeInfo, even when all
                // fields match.
                if (other.GetType() != GetType()) return false;

                // Labels compare ordinally, and double.Equals treats two NaN angles as equal,
                // unlike ==.
                return LegNum == other.LegNum &&
                       string.Equals(Label, other.Label, StringComparison.Ordinal) &&
                       DisplayAngle.Equals(other.DisplayAngle) &&
                       ComponentType == other.ComponentType &&
                       MeterEntry.Equals(other.MeterEntry);
            }

            public override int GetHashCode()
            {
                // Overflow from the repeated multiply by 397 wraps silently instead of throwing.
                unchecked
                {
                    var hashCode = LegNum;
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

/*
 * Carries a layer name and a layer index as a serializable value payload, with equality based on
 * an ordinal name match and an equal index.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public class LayerPositionValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Leaves LayerName null and LayerIndex at 0.
        /// </summary>
        public LayerPositionValueEventArgs()
        {
        }

        public LayerPositionValueEventArgs(string layerName, int layerIndex)
        {
            LayerName = layerName;
            LayerIndex = layerIndex;
        }

        [DataMember, ProtoMember(1)]
        public string LayerName { get; set; }

        [DataMember, ProtoMember(2)]
        public int LayerIndex { get; set; }

        public override string ToString()
        {
            // A space separates the base text, the name and the index, and a null name adds
            // nothing.
            return base.ToString() + " " + LayerName + " " + LayerIndex;
        }

        public override string ToDisplayString()
        {
            return string.Format("{0} {1}", LayerName, LayerIndex);
        }

        public bool Equals(LayerPositionValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // The ordinal comparison is case-sensitive, so "Base" and "base" are different layers,
            // while two null names count as equal.
            return string.Equals(LayerName, other.LayerName, StringComparison.Ordinal) && LayerIndex == other.LayerIndex;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LayerPositionValueEventArgs);
        }

        public override int GetHashCode()
        {
            // A null name hashes as 0 and the name hash is XORed with the index, so a null name
            // with index 3 hashes to 3.
            return (LayerName == null ? 0 : LayerName.GetHashCode()) ^ LayerIndex;
        }
    }
}

/*
 * Wraps a single LayerOption as an event argument for protobuf and DataContract serialization.
 * Equality depends only on that value and on the exact runtime type, and the hash code comes from
 * the same value.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [ProtoBuf.ProtoContract]
    [DataContract]
    public class LayerOptionsValueEventArgs : ValueEventArgs
    {
        public LayerOptionsValueEventArgs()
        {
        }

        public LayerOptionsValueEventArgs(LayerOption layerOptionValue)
        {
            LayerOptionValue = layerOptionValue;
        }
        public LayerOptionsValueEventArgs(LayerOptionsValueEventArgs e)
        {
            LayerOptionValue = e.LayerOptionValue;
        }

        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public LayerOption LayerOptionValue { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as LayerOptionsValueEventArgs);
        }

        protected bool Equals(LayerOptionsValueEventArgs other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // A subclass holding the same LayerOption is still not equal to this class.
            if (other.GetType() != GetType())
                return false;

            return LayerOptionValue.Equals( other.LayerOptionValue);
        }

        public override string ToString()
        {
            return base.ToString() + " " + LayerOptionValue;
        }

        public override string ToDisplayString()
        {
            // The display text is only the option's own text, without the prefix that ToString
            // adds from the base.
            return LayerOptionValue.ToString();
        }

        public override int GetHashCode()
        {
            // The hash is LayerOptionValue cast to int.
            return (int)LayerOptionValue;
        }
    }
}

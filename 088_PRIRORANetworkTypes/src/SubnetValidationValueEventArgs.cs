using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains validation error strings for subnet id(s) that clash.
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SubnetValidationValueEventArgs : ValueEventArgs
    {
        /// <inheritdoc />
        public override bool CanBeConsideredImmutable { get { return false; } }

        /// <summary>
        /// A new instance reports no clash and holds a non-null error string.
        /// </summary>
        public SubnetValidationValueEventArgs()
        {
            SubnetIsClashing = false;
            SubnetClashErrorStr = string.Empty;
        }

        /// <summary>
        /// Indicate if a subnet is clashing or not
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public bool SubnetIsClashing { get; set; }

        /// <summary>
        /// This property contains the description of the routing error
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public string SubnetClashErrorStr { get; set; }

        public bool Equals(SubnetValidationValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            // The exact type match keeps a derived instance from equalling a base one, so Equals
            // stays symmetric.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Compares through object.Equals, so two null error strings count as equal.
            return Equals(SubnetIsClashing, other.SubnetIsClashing)
                   && Equals(SubnetClashErrorStr, other.SubnetClashErrorStr);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            return Equals(obj as SubnetValidationValueEventArgs);
        }

        public override int GetHashCode()
        {
            return SubnetIsClashing.GetHashCode() * (SubnetClashErrorStr == null ? 0 : SubnetClashErrorStr.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", SubnetIsClashing, SubnetClashErrorStr);
        }
    }
}

namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Classification type information. For delegate and other code tied to specific classifications, local subclasses are the recommended approach.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class Classification : IEquatable<Classification>, IDeepCloneable {
        [DataMember]
        [ProtoMember(1)]
        private readonly string m_name;

        [DataMember]
        [ProtoMember(2)]
        private readonly bool m_isDaisyChainable;

        /// <summary>
        /// Shared sentinel; since equality is by name, any Classification named "None" equals it.
        /// </summary>
        public static readonly Classification None = new Classification("None");

        public Classification(string name, bool isDaisyChainable = false) {
            m_name = name;
            m_isDaisyChainable = isDaisyChainable;
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        private Classification() {
            // protobuf-net
        }

        /// <summary>
        /// The non-localized name of the classification
        /// </summary>
        public string Name {
            get { return m_name; }
        }

        /// <summary>
        /// Subclasses can override the display and default names, but equality and hashing use only
        /// the stored name.
        /// </summary>
        public virtual string UserFriendlyName {
            get { return Name; }
        }

        /// <summary>
        /// The default non-localized name of the classification. This is associated with tooling, switches, etc.
        /// </summary>
        public virtual string DefaultName {
            get { return Name; }
        }

        /// <summary>
        /// Indicates whether the entity is a bottom-level of a daisy-chain system.
        /// </summary>
        public bool IsDaisyChainable {
            get { return m_isDaisyChainable; }
        }

        /// <summary>
        /// The as-cast lets subclasses with the same name compare equal to the base type.
        /// </summary>
        public override bool Equals(object obj) {
            var that = obj as Classification;
            return !ReferenceEquals(that, null) && Equals(that);
        }

        public override int GetHashCode() {
            // Hashes the name only, which matches Equals; a null name throws here.
            return m_name.GetHashCode();
        }

        public bool Equals(Classification other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            // Only the name takes part; two classifications with different daisy-chain flags but
            // the same name are equal.
            return string.Equals(m_name, other.m_name, StringComparison.Ordinal);
        }

        public static bool operator ==(Classification left, Classification right) {
            // Handles null on the left so that null == null is true without calling a member.
            if (ReferenceEquals(left, null)) {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Classification left, Classification right) {
            return !(left == right);
        }

        public override string ToString() {
            return Name;
        }

        public object DeepClone() {
            // A shallow copy is enough because both fields are readonly and the string is
            // immutable.
            return MemberwiseClone();
        }
    }
}

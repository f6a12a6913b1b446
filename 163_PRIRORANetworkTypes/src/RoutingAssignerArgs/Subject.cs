/*
 * Defines the serializable subject hierarchy. AddressedSubject is identified only by its address
 * string.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs {
    /// <summary>
    /// KnownType lets the data-contract serializer handle these derived types where a member is
    /// declared as Subject.
    /// </summary>
    [KnownType(typeof(AddressedSubject))]
    [KnownType(typeof(RoutingSubject))]
    [DataContract]
    public abstract class Subject : IDeepCloneable {
        public abstract object DeepClone();
    }

    [DataContract]
    public class AddressedSubject : Subject, IEquatable<AddressedSubject> {
        public AddressedSubject(string addressString) {
            AddressString = addressString;
        }

        [DataMember]
        public string AddressString { get; private set; }

        public override string ToString() {
            return string.Format("Subject: {0}", AddressString);
        }

        public override bool Equals(object obj) {
            return Equals(obj as AddressedSubject);
        }

        /// <summary>
        /// Hashing uses the same field as Equals, so equal subjects hash alike.
        /// </summary>
        public override int GetHashCode() {
            return AddressString.GetHashCode();
        }

        public bool Equals(AddressedSubject other) {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;
            
            // Two distinct instances are equal exactly when their address strings match, using
            // ordinal string comparison.
            return AddressString == other.AddressString;
        }

        public override object DeepClone() {
            // A memberwise copy is enough here, because the only state is an immutable string.
            return MemberwiseClone();
        }
    }
}

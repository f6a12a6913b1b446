/*
 * Holds one immutable 64-bit integer as an event value, with a shared Zero instance, and equality
 * and hashing that use only that number and the exact runtime type.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event type containing a single 64bit integer
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class Int64ValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        public readonly long IntValue;

        /// <summary>
        /// Can be shared between callers because IntValue is readonly and is the only state this
        /// class adds.
        /// </summary>
        public static readonly Int64ValueEventArgs Zero = new Int64ValueEventArgs(0);

        public Int64ValueEventArgs(long intValue)
        {
            IntValue = intValue;
        }

        public Int64ValueEventArgs()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " " + IntValue;
        }

        public override string ToDisplayString()
        {
            // Invariant culture gives plain digits with a leading minus, e.g. -1234, whatever the
            // machine's locale.
            return IntValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool Equals(Int64ValueEventArgs other)
        {
            if (other == null)
                return false;

            // The exact type match means a subclass holding the same number is never equal.
            if (other.GetType() != GetType())
                return false;

            return IntValue.Equals(other.IntValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as Int64ValueEventArgs);
        }

        public override int GetHashCode()
        {
            return IntValue.GetHashCode();
        }
    }
}

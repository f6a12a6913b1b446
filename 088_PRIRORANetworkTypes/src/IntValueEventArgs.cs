/*
 * Holds one immutable 32-bit integer as an event value, compared by that number and the exact
 * runtime type.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event type containing a single Integer
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class IntValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        public readonly int IntValue;

        public IntValueEventArgs(int intValue)
        {
            IntValue = intValue;
        }

        public IntValueEventArgs()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " " + IntValue;
        }

        public override string ToDisplayString()
        {
            // Invariant culture keeps the output to plain digits and a minus sign, whatever the
            // locale, e.g. -42.
            return IntValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool Equals(IntValueEventArgs other)
        {
            if (other == null)
                return false;

            // A subclass instance holding the same number never equals a plain one.
            if (other.GetType() != GetType())
                return false;

            return IntValue.Equals(other.IntValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as IntValueEventArgs);
        }

        public override int GetHashCode()
        {
            // The value is its own hash, so 42 hashes to 42, which matches Equals comparing only
            // IntValue.
            return IntValue;
        }
    }
}

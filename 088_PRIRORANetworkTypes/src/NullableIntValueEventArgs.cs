/*
 * Holds an optional integer as an event value, with a shared NullValue instance, a dash as the
 * display text when no value is set, and equality that tells a missing value from 0.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event type containing a single integer value
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class NullableIntValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        public readonly int? NullableIntValue;

        public static readonly NullableIntValueEventArgs NullValue = new NullableIntValueEventArgs(null);

        public NullableIntValueEventArgs()
        {
            NullableIntValue = null;
        }

        public NullableIntValueEventArgs(int? nullableIntValue)
        {
            NullableIntValue = nullableIntValue;
        }

        public override string ToString()
        {
            return base.ToString() + " " + (NullableIntValue.HasValue ? NullableIntValue.ToString() : "null");
        }

        public override string ToDisplayString()
        {
            // The user sees - for a missing value, while ToString writes null.
            return NullableIntValue == null ? "-" : NullableIntValue.ToString();
        }

        public bool Equals(NullableIntValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            // Nullable equality treats two missing values as equal and a missing value as
            // different from 0.
            return NullableIntValue.Equals(other.NullableIntValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as NullableIntValueEventArgs);
        }

        public override int GetHashCode()
        {
            // A missing value hashes to 0, the same as a stored 0; Equals still keeps those two
            // apart.
            return NullableIntValue == null ? 0 : NullableIntValue.Value;
        }
    }
}

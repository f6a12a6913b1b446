/*
 * Carries a list of booleans as a value event argument that both DataContract and protobuf
 * serializers can handle, and exposes it read-only through BoolListValue. Equality compares
 * element by element and requires the exact same runtime type. Clone builds an independent copy of
 * the list, and the hash comes from the list contents.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class BoolListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly List<bool> m_boolListValue;

        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list show through
        /// BoolListValue; Clone gives a detached copy.
        /// </summary>
        public BoolListValueEventArgs(List<bool> boolListValue)
        {
            m_boolListValue = boolListValue;
        }

        public BoolListValueEventArgs()
        {
            m_boolListValue = new List<bool>();
        }

        public IReadOnlyList<bool> BoolListValue { get { return m_boolListValue; } }

        public override string ToString()
        {
            return base.ToString() + " " + string.Join( ",", m_boolListValue );
        }

        public override object Clone()
        {
            return new BoolListValueEventArgs(new List<bool>(m_boolListValue));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BoolListValueEventArgs);
        }

        protected bool Equals(BoolListValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other == this)
                return true;

            if (other.GetType() != GetType())
                return false;

            if (other.BoolListValue.Count != BoolListValue.Count)
                return false;

            // The counts already match, so indexing other at the same position stays in range; any
            // mismatching element makes the result false.
            return !BoolListValue.Where(
                (t, i) => other.BoolListValue[i] != t
            ).Any();
        }

        public override int GetHashCode()
        {
            return m_boolListValue.GetHashCodeOfEnumerable();
        }


    }
}

/*
 * Identifies a control by name, regular number, regularity and index, serialized through
 * DataContract and protobuf, with a 64-bit hash of the four parts fixed at construction. Equals
 * compares only the hash, while DetailsAreEqual compares each field. GetHashCode folds the stored
 * hash to 32 bits, so ids that are equal by Equals also share a hash code.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Hashing;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ControlId
    {
        [DataMember] [ProtoMember(1)] private readonly string m_name;
        [DataMember] [ProtoMember(2)] private readonly int m_regular;
        [DataMember] [ProtoMember(3)] private readonly AssignerRegularity m_regularity;
        [DataMember] [ProtoMember(4)] private readonly int m_index;
        [DataMember] [ProtoMember(5)] private readonly ulong m_hashU64;

        public ControlId(string name, AssignerRegularity regularity, int regular, int index)
        {
            // Interned name; a null name makes String.Intern throw.
            m_name = String.Intern(name);
            m_regular = regular;
            m_regularity = regularity;
            m_index = index;
            // GetHashCodeU64 here takes regular before regularity, but passes them to the hash in
            // the same order as the other id types do.
            m_hashU64 = GetHashCodeU64(name, regular, regularity, index);
        }

        /// <summary>
        /// An id of index 0, of regular 0 unless one is given: the short form its callers use.
        /// </summary>
        public ControlId(string name, AssignerRegularity regularity, int regular = 0)
            : this(name, regularity, regular, 0)
        {
        }

        /// <summary>
        /// Copies the hash as stored rather than recomputing it.
        /// </summary>
        public ControlId(ControlId controlId)
        {
            m_name = controlId.m_name;
            m_regular = controlId.m_regular;
            m_regularity = controlId.m_regularity;
            m_index = controlId.m_index;
            m_hashU64 = controlId.m_hashU64;
        }

        // Parameterless constructor for protobuf
        public ControlId()
        {
        }

        public string Name => m_name;
        public int Regular => m_regular;
        public AssignerRegularity Regularity => m_regularity;
        public int Index => m_index;
        public ulong HashU64 => m_hashU64;

        public override string ToString()
        {
            var sb = new StringBuilder("\"", 128);
            sb.Append(Name).Append("\" ").Append(Regularity).Append(" ").Append(Regular).Append(" ").Append(Index);
            return sb.ToString();
        }

        public static ulong GetHashCodeU64(string name, int regular, AssignerRegularity regularity, int index)
        {
            return JenkinsHash64.Calculate(name, AssignerRegularityHelper.HashName(regularity), regular, index);
        }

        public bool DetailsAreEqual(ControlId other)
        {
            // Ordinal, case-sensitive comparison of each field; other must not be null.
            return m_name.Equals(other.m_name, StringComparison.Ordinal)
                   && m_regular == other.m_regular
                   && m_regularity == other.m_regularity
                   && m_index == other.m_index;
        }

        public bool Equals(ControlId other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.GetType() != GetType()) return false;
            // Same type and same 64-bit hash are all that is checked.
            return m_hashU64 == other.m_hashU64;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ControlId);
        }

        public override int GetHashCode()
        {
            // XORs the high 32 bits onto the low 32 and keeps the low 32, so a hash of
            // 0x00000001_00000002 gives 3.
            return (int)(m_hashU64 >> 32 ^ m_hashU64);
        }
    }
}

/*
 * Identifies a function group by name, regularity, regular number and index, with a 64-bit hash of
 * the four parts stored at construction and carried over by the copy constructor. Equality is
 * decided by that hash alone, while GetHashCode XORs the fields. Only DataContract attributes are
 * present, and the parameterless constructor leaves all fields at their defaults.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Hashing;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    public class FunctionGroupId
    {
        [DataMember] private readonly string m_name;
        [DataMember] private readonly int m_regular;
        [DataMember] private readonly AssignerRegularity m_regularity;
        [DataMember] private readonly int m_index;
        [DataMember] private readonly ulong m_hashU64;

        // Parameterless constructor for XmlSerializer
        public FunctionGroupId()
        {
        }

        public FunctionGroupId(string name, AssignerRegularity regularity, int regular, int index)
        {
            // The interned name lets equal names share one string instance; a null name makes
            // String.Intern throw.
            m_name = String.Intern(name);
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
            m_hashU64 = GetHashCodeU64(name, regular, regularity, index);
        }

        /// <summary>
        /// Copies the hash as stored, so the copy and the source compare equal.
        /// </summary>
        public FunctionGroupId(FunctionGroupId functionGroupId)
        {
            m_name = functionGroupId.m_name;
            m_regularity = functionGroupId.m_regularity;
            m_regular = functionGroupId.m_regular;
            m_index = functionGroupId.m_index;
            m_hashU64 = functionGroupId.m_hashU64;
        }

        public string Name => m_name;
        public AssignerRegularity Regularity => m_regularity;
        public int Regular => m_regular;
        public int Index => m_index;
        public ulong HashU64 => m_hashU64;


        public override string ToString()
        {
            var sb = new StringBuilder("\"", 128);
            sb.Append(Name).Append("\" ").Append(Regularity).Append(" ").Append(Regular).Append(" ").Append(Index);
            return sb.ToString();
        }

        /// <summary>
        /// The parameter order differs from ControlGroupId's, but the parts reach the hash in the
        /// same order.
        /// </summary>
        public static ulong GetHashCodeU64(string name, int regular, AssignerRegularity regularity, int index)
        {
            return JenkinsHash64.Calculate(name, AssignerRegularityHelper.HashName(regularity), regular, index);
        }

        public bool Equals(FunctionGroupId other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.GetType() != GetType()) return false;

            // Different types were rejected above; the same type with the same hash is equal.
            return m_hashU64 == other.m_hashU64;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FunctionGroupId);
        }

        public override int GetHashCode()
        {
            // The order of the XOR terms does not matter; regularity contributes its integer
            // value, and equal regular and index cancel, as in 3 ^ 3 = 0.
            return m_name.GetHashCode()
                   ^ Convert.ToInt32(m_regularity, CultureInfo.InvariantCulture)
                   ^ m_regular
                   ^ m_index;
        }
    }
}

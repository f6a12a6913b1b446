/*
 * Identifies a control group by name, regularity, regular number and index, and stores a 64-bit
 * Jenkins hash of those four parts computed once at construction. Equals compares only that stored
 * hash, while GetHashCode XORs the individual fields. The parameterless constructor leaves every
 * field at its default for serializers.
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
    public class ControlGroupId
    {
        [DataMember] private readonly string m_name;
        [DataMember] private readonly AssignerRegularity m_regularity;
        [DataMember] private readonly int m_regular;
        [DataMember] private readonly int m_index;
        [DataMember] private readonly ulong m_hashU64;

        // Parameterless constructor for XmlSerializer
        public ControlGroupId()
        {
        }

        public ControlGroupId(string name, AssignerRegularity regularity, int regular, int index)
        {
            // Interning lets equal names share one string instance; String.Intern throws on a null
            // name.
            m_name = String.Intern(name);
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
            m_hashU64 = GetHashCodeU64(name, regularity, regular, index);
        }

        /// <summary>
        /// Copies the stored hash instead of recomputing it, so the copy equals the source.
        /// </summary>
        public ControlGroupId(ControlGroupId controlGroupId)
        {
            m_name = controlGroupId.m_name;
            m_regularity = controlGroupId.m_regularity;
            m_regular = controlGroupId.m_regular;
            m_index = controlGroupId.m_index;
            m_hashU64 = controlGroupId.m_hashU64;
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

        public static ulong GetHashCodeU64(string name, AssignerRegularity regularity, int regular, int index)

        {
            // Regularity goes through AssignerRegularityHelper.HashName before being hashed
            // together with the other three parts.
            return JenkinsHash64.Calculate(name, AssignerRegularityHelper.HashName(regularity), regular, index);
        }

        public bool Equals(ControlGroupId other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.GetType() != GetType()) return false;
            // Two ids built from the same four parts get the same hash and so compare equal,
            // whatever the instance.
            return m_hashU64 == other.m_hashU64;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ControlGroupId);
        }

        public override int GetHashCode()
        {
            // XOR lets equal terms cancel: regular 5 with index 5 adds nothing, the same as
            // regular 0 with index 0.
            return m_name.GetHashCode()
                   ^ m_regular
                   ^ Convert.ToInt32(m_regularity, CultureInfo.InvariantCulture)
                   ^ m_index;
        }
    }
}

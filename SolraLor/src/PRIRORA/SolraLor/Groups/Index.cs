using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Groups
{
    /// <summary>
    /// A host's place within its group, counted from 1; the default value is the unset place,
    /// which the group fills in with its first free one.
    /// </summary>
    [DataContract(Name = "Index")]
    public struct Index : IEquatable<Index>, IComparable<Index>
    {
        [DataMember(Name = "Value")]
        private ushort m_value;

        public Index(ushort value)
        {
            m_value = value;
        }

        public ushort Value
        {
            get { return m_value; }
        }

        public bool IsSet
        {
            get { return m_value != 0; }
        }

        public bool Equals(Index other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is Index && Equals((Index)obj);
        }

        public override int GetHashCode()
        {
            return m_value;
        }

        public int CompareTo(Index other)
        {
            return m_value.CompareTo(other.m_value);
        }

        public static bool operator ==(Index left, Index right)
        {
            return left.m_value == right.m_value;
        }

        public static bool operator !=(Index left, Index right)
        {
            return left.m_value != right.m_value;
        }

        public override string ToString()
        {
            return m_value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

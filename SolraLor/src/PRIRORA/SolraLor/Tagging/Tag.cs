using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// A tag local to one entity, known by its name alone. Tags with equal names are equal.
    /// </summary>
    [DataContract(Name = "Tag")]
    public sealed class Tag : ITag, IEquatable<Tag>
    {
        [DataMember(Name = "Name")]
        private string m_name;

        public Tag(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        public bool Equals(Tag other)
        {
            return other != null && string.Equals(m_name, other.m_name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Tag);
        }

        public override int GetHashCode()
        {
            return m_name == null ? 0 : m_name.GetHashCode();
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}

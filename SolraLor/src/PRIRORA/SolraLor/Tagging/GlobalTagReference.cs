using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// An entity's tag that is one of the network's <see cref="GlobalTag"/>s. Only the tag's id
    /// travels; a receiver resolves it to the tag it knows (<see cref="GlobalTagsLookupExtensions"/>)
    /// before reading its name. References to the same tag are equal.
    /// </summary>
    [DataContract(Name = "GlobalTagReference")]
    public sealed class GlobalTagReference : ITag, IEquatable<GlobalTagReference>
    {
        [DataMember(Name = "Uid")]
        private int m_uid;

        private GlobalTag m_globalTag;

        public GlobalTagReference(GlobalTag globalTag)
        {
            m_uid = globalTag.Uid;
            m_globalTag = globalTag;
        }

        public int Uid
        {
            get { return m_uid; }
        }

        /// <summary>
        /// The tag referred to; null until resolved (or when the tag is not known).
        /// </summary>
        public GlobalTag GlobalTag
        {
            get { return m_globalTag; }
            internal set { m_globalTag = value; }
        }

        /// <summary>
        /// The name of the tag referred to; null while unresolved.
        /// </summary>
        public string Name
        {
            get { return m_globalTag == null ? null : m_globalTag.Name; }
        }

        public bool Equals(GlobalTagReference other)
        {
            return other != null && m_uid == other.m_uid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GlobalTagReference);
        }

        public override int GetHashCode()
        {
            return m_uid;
        }

        public override string ToString()
        {
            return Name ?? "#" + m_uid;
        }
    }
}

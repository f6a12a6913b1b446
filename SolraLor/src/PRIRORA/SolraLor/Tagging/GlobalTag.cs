using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// A tag defined once for the whole network (by the <see cref="GlobalTagsRegistry"/>) and put
    /// on entities through <see cref="GlobalTagReference"/>s. Its unique id identifies it: two
    /// global tags are equal when their ids are.
    /// </summary>
    [DataContract(Name = "GlobalTag")]
    public sealed class GlobalTag : ITag, IEquatable<GlobalTag>
    {
        [DataMember(Name = "Uid")]
        private int m_uid;

        [DataMember(Name = "Name")]
        private string m_name;

        [DataMember(Name = "IsTopLevel")]
        private bool m_isTopLevel;

        public GlobalTag(int uid, string name, bool isTopLevel)
        {
            m_uid = uid;
            m_name = name;
            m_isTopLevel = isTopLevel;
        }

        public int Uid
        {
            get { return m_uid; }
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Top-level tags are listed apart from (and before) the general ones.
        /// </summary>
        public bool IsTopLevel
        {
            get { return m_isTopLevel; }
        }

        public bool Equals(GlobalTag other)
        {
            return other != null && m_uid == other.m_uid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GlobalTag);
        }

        public override int GetHashCode()
        {
            return m_uid;
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}

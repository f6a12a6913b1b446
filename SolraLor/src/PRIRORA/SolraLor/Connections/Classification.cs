using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// The kind of a connection, by the title of the protocol it carries (see
    /// <see cref="CommunicationsProtocolRegistry"/>). Equal when the titles are.
    /// </summary>
    [DataContract(Name = "Classification")]
    public sealed class Classification : IEquatable<Classification>
    {
        [DataMember(Name = "Title")]
        private string m_title;

        public Classification(string title)
        {
            m_title = title;
        }

        public string Title
        {
            get { return m_title; }
        }

        public bool Equals(Classification other)
        {
            return other != null && string.Equals(m_title, other.m_title, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Classification);
        }

        public override int GetHashCode()
        {
            return m_title == null ? 0 : m_title.GetHashCode();
        }

        public override string ToString()
        {
            return m_title;
        }
    }
}

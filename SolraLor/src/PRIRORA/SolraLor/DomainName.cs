using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The full name of a domain: the names of the domains from its host down to it, joined by
    /// dots ('host.subhost.slot.name[.component]'). A first part of <see cref="LocalHostName"/>
    /// stands for the local host. Names compare without regard to case.
    /// </summary>
    public sealed class DomainName : IEquatable<DomainName>
    {
        public const char Separator = '.';

        /// <summary>
        /// Stands, as the first part of a name, for the host the name is resolved on.
        /// </summary>
        public const string LocalHostName = "LOCALHOST";

        /// <summary>
        /// The empty name: what looking up an unknown address gives.
        /// </summary>
        public static readonly DomainName Blank = new DomainName(string.Empty);

        private readonly string m_text;

        public DomainName(string text)
        {
            m_text = text ?? string.Empty;
        }

        /// <summary>
        /// A copy of <paramref name="name"/>; with <paramref name="relativeToLocalHost"/> the local
        /// host's name in first place is written <see cref="LocalHostName"/>.
        /// </summary>
        public DomainName(DomainName name, bool relativeToLocalHost)
        {
            string text = name == null ? string.Empty : name.m_text;
            if (relativeToLocalHost && NetManager.Instance != null)
            {
                string[] parts = Split(text);
                string localName = NetManager.Instance.LocalName;
                if (parts.Length > 0 && !string.IsNullOrEmpty(localName)
                    && string.Equals(parts[0], localName, StringComparison.OrdinalIgnoreCase))
                {
                    parts[0] = LocalHostName;
                    text = string.Join(Separator.ToString(), parts);
                }
            }

            m_text = text;
        }

        /// <summary>
        /// The names from the host down, none for the blank name.
        /// </summary>
        internal string[] Parts
        {
            get { return Split(m_text); }
        }

        /// <summary>
        /// The deepest field the name holds (one field per part, from the host down);
        /// <see cref="DomainField.None"/> for the blank name.
        /// </summary>
        public DomainField QualifiedTo
        {
            get { return (DomainField)Math.Min(Parts.Length, (int)DomainField.Component); }
        }

        /// <summary>
        /// The text of one field of the name; empty for a field the name does not hold.
        /// </summary>
        public string GetDomainFieldAsString(DomainField field)
        {
            string[] parts = Parts;
            int index = (int)field - 1;
            return field <= QualifiedTo && index >= 0 ? parts[index] : string.Empty;
        }

        /// <summary>
        /// The subhost part of the name (empty when the name does not hold it).
        /// </summary>
        public string SubHost
        {
            get { return GetDomainFieldAsString(DomainField.SubHost); }
        }

        /// <summary>
        /// The slot part of the name (empty when the name does not hold it).
        /// </summary>
        public string Slot
        {
            get { return GetDomainFieldAsString(DomainField.Slot); }
        }

        /// <summary>
        /// The I/O part of the name (empty when the name does not hold it).
        /// </summary>
        public string IOIndex
        {
            get { return GetDomainFieldAsString(DomainField.IO); }
        }

        /// <summary>
        /// The component part of the name (empty when the name does not hold it).
        /// </summary>
        public string Component
        {
            get { return GetDomainFieldAsString(DomainField.Component); }
        }

        private static string[] Split(string text)
        {
            return text.Length == 0 ? new string[0] : text.Split(Separator);
        }

        public bool Equals(DomainName other)
        {
            return !ReferenceEquals(other, null) && string.Equals(m_text, other.m_text, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DomainName);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(m_text);
        }

        public static bool operator ==(DomainName left, DomainName right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(DomainName left, DomainName right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}

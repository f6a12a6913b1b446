/*
 * Describes a format for display by pairing a long and a short name with its FormatId, and wraps a
 * list of these as an event value. FormatInfo compares by value across all three fields, with the
 * identifier compared through FormatId's own equality. Its component count is read from the
 * FormatId, so it has no field of its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class FormatInfo
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly string m_displayName;

        [DataMember]
        [ProtoMember(2)]
        private readonly string m_shortDisplayName;

        [DataMember]
        [ProtoMember(3)]
        private readonly FormatId m_formatId;

        public string DisplayName { get { return m_displayName; } }
        public string ShortDisplayName { get { return m_shortDisplayName; } }
        public FormatId FormatId { get { return m_formatId; } }
        /// <summary>
        /// Read through m_formatId, so it throws on an instance built with the parameterless
        /// constructor and never filled.
        /// </summary>
        public int NumComponents { get { return m_formatId.NumComponents; } }

        public FormatInfo(string displayName, string shortDisplayName, FormatId formatId)
        {
            this.m_displayName = displayName;
            this.m_shortDisplayName = shortDisplayName;
            this.m_formatId = formatId;
        }

        public FormatInfo()
        {

        }

        /// <summary>
        /// Value equality: null is never equal, the same reference always is, and an object of
        /// another runtime type is never equal.
        /// </summary>
        public bool Equals(FormatInfo other)
        {
            if (other == null)
            {
                return false;
            }
            if (other == this)
            {
                return true;
            }
            if (other.GetType() != this.GetType())
            {
                return false;
            }
            // Both names must match ordinally (case-sensitive), and the identifiers must be equal
            // by FormatId's rules.
            return (this.m_displayName.Equals(other.m_displayName, StringComparison.Ordinal)) && (this.m_shortDisplayName.Equals(other.m_shortDisplayName, StringComparison.Ordinal)) && (this.m_formatId.Equals(other.m_formatId));
        }


        public override bool Equals(Object obj)
        {
            return this.Equals(obj as FormatInfo);
        }


        public override int GetHashCode()
        {
            // Every field compared in Equals feeds the hash, so equal instances always hash alike.
            return (this.m_displayName.GetHashCode()) ^ (this.m_shortDisplayName.GetHashCode()) ^ (this.m_formatId.GetHashCode());
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // "Full HD" with a three-component identifier gives "Full HD (3)"; the short name is
            // left out.
            sb.Append(this.DisplayName).Append(" (").Append(this.NumComponents).Append(")");
            return sb.ToString();
        }
    }

    [DataContract]
    [ProtoContract]
    public class FormatInfoListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly List<FormatInfo> m_formatInfos;

        public FormatInfoListValueEventArgs(List<FormatInfo> formatInfos)
        {
            this.m_formatInfos = formatInfos;
        }

        public FormatInfoListValueEventArgs()
        {
            this.m_formatInfos = new List<FormatInfo>();
        }

        public IReadOnlyList<FormatInfo> FormatInfos { get { return this.m_formatInfos; } }

        public override string ToString()
        {
            // List<T> does not override ToString, so this appends the list's type name rather than
            // its items.
            return base.ToString() + " " + (this.FormatInfos != null ? this.FormatInfos.ToString() : null);
        }
    }
}

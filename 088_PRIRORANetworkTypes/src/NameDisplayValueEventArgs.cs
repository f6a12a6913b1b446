/*
 * Carries a long and a short name, each with its NameEditStatus, plus a format component string.
 * The four name fields are readonly and are set once, by the four-argument constructor or by a
 * serializer; only FormatCompString can change afterwards. ToString lists every field for
 * diagnostics, while ToDisplayString gives only the long name.
 */
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof (ChannelNameOptionDisplayValueEventArgs))]
    public class NameDisplayValueEventArgs : ValueEventArgs
    {
        // Protobuf
        public NameDisplayValueEventArgs()
        {
        }

        public NameDisplayValueEventArgs(NameEditStatus longNameEditStatus, string longName,
                                         NameEditStatus shortNameEditStatus, string shortName)
        {
            m_longNameEditStatus = longNameEditStatus;
            m_longName = longName;
            m_shortNameEditStatus = shortNameEditStatus;
            m_shortName = shortName;
        }

        [DataMember]
        [ProtoMember(1)]
        private readonly NameEditStatus m_longNameEditStatus;

        [DataMember]
        [ProtoMember(2)]
        private readonly NameEditStatus m_shortNameEditStatus;

        /// <summary>
        /// Empty for the parameterless constructor; the four-argument constructor stores whatever
        /// it gets, including null.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        private readonly string m_longName = "";

        [DataMember]
        [ProtoMember(4)]
        private readonly string m_shortName = "";

        /// <summary>
        /// No constructor sets this field, so every instance starts with the empty default,
        /// including one copied into ChannelNameOptionDisplayValueEventArgs.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        private string m_formatCompString = "";

        public NameEditStatus LongNameEditStatus
        {
            get { return m_longNameEditStatus; }
        }

        public NameEditStatus ShortNameEditStatus
        {
            get { return m_shortNameEditStatus; }
        }

        public string LongName
        {
            get { return m_longName; }
        }

        public string ShortName
        {
            get { return m_shortName; }
        }

        public string FormatCompString
        {
            get { return m_formatCompString; }
            set { m_formatCompString = value; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append(" \n");
            sb.Append("Long: Status=").Append(m_longNameEditStatus).Append(": \"").Append(m_longName).Append("\" \n");
            sb.Append("Short: Status=").Append(ShortNameEditStatus).Append(": \"").Append(m_shortName).Append("\" \n");
            sb.Append("FormatComponent: \"").Append(m_formatCompString).Append("\"");
            return sb.ToString();
        }

        /// <summary>
        /// Only the long name is shown; the short name and the format string are left out.
        /// </summary>
        public override string ToDisplayString()
        {
            return m_longName;
        }
    }
}

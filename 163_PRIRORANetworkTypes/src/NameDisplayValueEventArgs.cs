/*
 * Carries a long and a short name, each with its own edit status, as event values that can be
 * serialized by both DataContract and protobuf. NameDisplayValueEventArgs adds a settable format
 * component string. ChannelNameOptionDisplayValueEventArgs extends it with five alternative
 * labels, and GetName picks one of them by ChannelNameOption. LongNameSetValueEventArgs is a
 * separate type that holds only a long name and its status. Serialized data depends on the
 * ProtoMember and ProtoInclude numbers, so they must stay unchanged.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(ChannelNameOptionDisplayValueEventArgs))]
    public class NameDisplayValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        readonly NameEditStatus m_longNameEditStatus;

        [DataMember]
        [ProtoMember(2)]
        readonly NameEditStatus m_shortNameEditStatus;

        [DataMember]
        [ProtoMember(3)]
        readonly string m_longName = "";

        [DataMember]
        [ProtoMember(4)]
        readonly string m_shortName = "";

        /// <summary>
        /// This is the only mutable field, and no constructor sets it, so callers assign it through
        /// FormatCompString after construction.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        string m_formatCompString = "";

        public NameDisplayValueEventArgs() { }

        public NameDisplayValueEventArgs(NameEditStatus longNameEditStatus, string longName, NameEditStatus shortNameEditStatus,
            string shortName)
        {
            m_longNameEditStatus = longNameEditStatus;
            m_longName = longName;
            m_shortNameEditStatus = shortNameEditStatus;
            m_shortName = shortName;

        }

        public NameEditStatus LongNameEditStatus { get { return m_longNameEditStatus; } }
        public NameEditStatus ShortNameEditStatus { get { return m_shortNameEditStatus; } }

        public string LongName { get { return m_longName; } }
        public string ShortName { get { return m_shortName; } }
        public string FormatCompString { get { return m_formatCompString; } set { m_formatCompString = value; } }

        public override string ToString()
        {
            // Starts from the base text and appends one line per name, for example Long: Status=X:
            // "Main", then the format component in quotes.
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(" \n");
            sb.Append("Long: Status=").Append(m_longNameEditStatus).Append(": \"").Append(m_longName).Append("\" \n");
            sb.Append("Short: Status=").Append(ShortNameEditStatus).Append(": \"").Append(m_shortName).Append("\" \n");
            sb.Append("FormatComponent: \"").Append(m_formatCompString).Append("\"");
            return sb.ToString();
        }

        /// <summary>
        /// Only the long name is displayed; the short name and format string are ignored.
        /// </summary>
        public override string ToDisplayString()
        {
            return m_longName;
        }
    }

    [DataContract]
    [ProtoContract]
    public class LongNameSetValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Holds just one long name and its status, with no short name.
        /// </summary>
        public LongNameSetValueEventArgs(string name, NameEditStatus status)
        {
            m_longNameEditStatus = status;
            m_longName = name;
        }
        public LongNameSetValueEventArgs() { }
        [DataMember]
        [ProtoMember(1)]
        private readonly NameEditStatus m_longNameEditStatus;

        [DataMember]
        [ProtoMember(2)]
        private readonly String m_longName = "";

        public NameEditStatus LongNameEditStatus
        {
            get { return m_longNameEditStatus; }
        }

        public String LongName
        {
            get { return m_longName; }
        }
    }

    [ProtoContract]
    [DataContract]
    public class ChannelNameOptionDisplayValueEventArgs : NameDisplayValueEventArgs
    {
        public ChannelNameOptionDisplayValueEventArgs()
        {
        }

        /// <summary>
        /// Copies only the two names and their statuses; the source's FormatCompString is not
        /// copied, and the five labels start null until they are set.
        /// </summary>
        public ChannelNameOptionDisplayValueEventArgs(NameDisplayValueEventArgs baseClassArgs)
        : base(baseClassArgs.LongNameEditStatus, baseClassArgs.LongName, baseClassArgs.ShortNameEditStatus, baseClassArgs.ShortName)
        {
        }

        /// <summary>
        /// Because protobuf nests the subtype under ProtoInclude, these tags 1–5 are scoped to this
        /// type and do not collide with the base's tags 1–5.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public String UserLabel { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public String InheritedLabel { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public String IoLogicalDevice { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public String IoPhysicalDevice { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public String PathNumber { get; set; }

        /// <summary>
        /// Returns the label that matches the option, which may be null if that label was never
        /// set.
        /// </summary>
        public String GetName(ChannelNameOption option)
        {
            switch (option)
            {
                case ChannelNameOption.UserLabel:
                    return UserLabel;
                case ChannelNameOption.InheritedLabel:
                    return InheritedLabel;
                case ChannelNameOption.IoLogicalDevice:
                    return IoLogicalDevice;
                case ChannelNameOption.IoPhysicalDevice:
                    return IoPhysicalDevice;
                case ChannelNameOption.PathNumber:
                    return PathNumber;
            }
            // Reached only for an option value outside the five handled cases.
            throw new NotImplementedException();
        }

    }
}

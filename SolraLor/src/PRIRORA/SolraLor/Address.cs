using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Where a domain sits in the network: host, sub-host, slot, I/O (with its style, source or
    /// destination) and component, each field nested in the one before it. An address is qualified
    /// down to some level (<see cref="QualifiedTo"/>); the fields below that level are masked. The
    /// default value is <see cref="FullyMasked"/>, which stands for the whole network and for a
    /// failed resolution.
    /// </summary>
    /// <remarks>
    /// Text form (<see cref="ToString"/>, <see cref="TryParse"/>): the host id in hexadecimal,
    /// then the set fields separated by dots, the I/O field led by its style letter (S source,
    /// D destination, A any, N none); for example <c>0000002A.3.1.S5.2</c>. The fully masked
    /// address is <c>*</c>.
    /// </remarks>
    [DataContract(Name = "Address")]
    [Serializable]
    public struct Address : IEquatable<Address>, INetDecoratable
    {
        public static readonly Address FullyMasked = default(Address);

        private const string FullyMaskedText = "*";

        [DataMember(Name = "QualifiedTo")]
        private AddressQualification m_qualifiedTo;

        [DataMember(Name = "HostID")]
        private HostID m_hostId;

        [DataMember(Name = "SubHost")]
        private ushort m_subHost;

        [DataMember(Name = "Slot")]
        private ushort m_slot;

        [DataMember(Name = "IOStyle")]
        private IoStyle m_ioStyle;

        [DataMember(Name = "IO")]
        private ushort m_io;

        [DataMember(Name = "Component")]
        private ushort m_component;

        /// <summary>
        /// The address of the given text form (see <see cref="Parse"/>).
        /// </summary>
        public Address(string text)
            : this()
        {
            this = Parse(text);
        }

        public Address(HostID hostId)
            : this(AddressQualification.HostID, hostId, 0, 0, IoStyle.None, 0, 0)
        {
        }

        public Address(HostID hostId, ushort subHost)
            : this(AddressQualification.SubHost, hostId, subHost, 0, IoStyle.None, 0, 0)
        {
        }

        public Address(HostID hostId, ushort subHost, ushort slot)
            : this(AddressQualification.Slot, hostId, subHost, slot, IoStyle.None, 0, 0)
        {
        }

        public Address(HostID hostId, ushort subHost, ushort slot, IoStyle ioStyle, ushort io)
            : this(AddressQualification.IO, hostId, subHost, slot, ioStyle, io, 0)
        {
        }

        public Address(HostID hostId, ushort subHost, ushort slot, IoStyle ioStyle, ushort io, ushort component)
            : this(AddressQualification.Component, hostId, subHost, slot, ioStyle, io, component)
        {
        }

        private Address(AddressQualification qualifiedTo, HostID hostId, ushort subHost, ushort slot,
            IoStyle ioStyle, ushort io, ushort component)
        {
            // Masked fields are cleared, so equal addresses are equal field by field.
            m_qualifiedTo = qualifiedTo;
            m_hostId = qualifiedTo >= AddressQualification.HostID ? hostId : HostID.Default;
            m_subHost = qualifiedTo >= AddressQualification.SubHost ? subHost : (ushort)0;
            m_slot = qualifiedTo >= AddressQualification.Slot ? slot : (ushort)0;
            m_ioStyle = qualifiedTo >= AddressQualification.IO ? ioStyle : IoStyle.None;
            m_io = qualifiedTo >= AddressQualification.IO ? io : (ushort)0;
            m_component = qualifiedTo >= AddressQualification.Component ? component : (ushort)0;
        }

        public AddressQualification QualifiedTo
        {
            get { return m_qualifiedTo; }
        }

        public HostID HostID
        {
            get { return m_hostId; }
        }

        /// <summary>
        /// The number of the host id.
        /// </summary>
        public uint Host
        {
            get { return m_hostId.Value; }
        }

        public ushort SubHost
        {
            get { return m_subHost; }
        }

        public ushort Slot
        {
            get { return m_slot; }
        }

        /// <summary>
        /// Source or destination for an I/O or component address; <see cref="IoStyle.Any"/> for an
        /// address above the I/O level, which covers both sides.
        /// </summary>
        public IoStyle IOStyle
        {
            get { return m_qualifiedTo >= AddressQualification.IO ? m_ioStyle : IoStyle.Any; }
        }

        public ushort IO
        {
            get { return m_io; }
        }

        public ushort Component
        {
            get { return m_component; }
        }

        /// <summary>
        /// The value of one field below the host; <see cref="ushort.MaxValue"/> where the field is
        /// masked.
        /// </summary>
        public ushort this[AddressQualification field]
        {
            get
            {
                if (field > m_qualifiedTo)
                {
                    return ushort.MaxValue;
                }

                switch (field)
                {
                    case AddressQualification.SubHost:
                        return m_subHost;
                    case AddressQualification.Slot:
                        return m_slot;
                    case AddressQualification.IO:
                        return m_io;
                    case AddressQualification.Component:
                        return m_component;
                    default:
                        throw new ArgumentOutOfRangeException("field", field, "Only the fields below the host have a number");
                }
            }
        }

        public bool IsFullyMasked
        {
            get { return m_qualifiedTo == AddressQualification.FullyMasked; }
        }

        public bool IsFullyQualified
        {
            get { return m_qualifiedTo == AddressQualification.Component; }
        }

        public bool IsHostID
        {
            get { return m_qualifiedTo == AddressQualification.HostID; }
        }

        public bool IsSubHost
        {
            get { return m_qualifiedTo == AddressQualification.SubHost; }
        }

        public bool IsIO
        {
            get { return m_qualifiedTo == AddressQualification.IO; }
        }

        public bool IsComponent
        {
            get { return m_qualifiedTo == AddressQualification.Component; }
        }

        public bool IsSource
        {
            get { return m_qualifiedTo >= AddressQualification.IO && m_ioStyle == IoStyle.Source; }
        }

        public bool IsDestination
        {
            get { return m_qualifiedTo >= AddressQualification.IO && m_ioStyle == IoStyle.Destination; }
        }

        /// <summary>
        /// Qualified at least to a host that is set.
        /// </summary>
        public bool IsValid
        {
            get { return m_qualifiedTo != AddressQualification.FullyMasked && m_hostId.IsSet; }
        }

        /// <summary>
        /// True when the address's host is registered with the node's network and online.
        /// </summary>
        public bool IsHostOnline()
        {
            Domain host = IsFullyMasked ? null : NetManager.Instance.Domains.GetDomain(new Address(m_hostId));
            return host != null && host.NetStatus == NetworkStatus.Online;
        }

        /// <summary>
        /// The address one level up, which nests this one; the fully masked address stays fully
        /// masked.
        /// </summary>
        public Address CreateNester()
        {
            if (IsFullyMasked)
            {
                return FullyMasked;
            }

            return TruncatedTo(m_qualifiedTo - 1);
        }

        /// <summary>
        /// The address one level down, under this one, with the given index there; an IO's
        /// component keeps the IO's style. A slot's IOs need a style, so a slot address cannot
        /// be nested this way; nor can a component address.
        /// </summary>
        public Address CreateNested(ushort index)
        {
            switch (m_qualifiedTo)
            {
                case AddressQualification.HostID:
                    return new Address(m_hostId, index);
                case AddressQualification.SubHost:
                    return new Address(m_hostId, m_subHost, index);
                case AddressQualification.IO:
                    return new Address(m_hostId, m_subHost, m_slot, m_ioStyle, m_io, index);
                default:
                    throw new InvalidOperationException("Cannot nest an index under " + this);
            }
        }

        /// <summary>
        /// The address one level down, under this one, with the given index there; under a slot
        /// address the new IO takes the given style, at the other levels the style does not apply.
        /// </summary>
        public Address CreateNested(ushort index, IoStyle ioStyle)
        {
            if (m_qualifiedTo == AddressQualification.Slot)
                return new Address(m_hostId, m_subHost, m_slot, ioStyle, index);
            return CreateNested(index);
        }

        /// <summary>
        /// True when <paramref name="other"/> lies strictly inside this address: it is qualified
        /// deeper and agrees with every field this address sets. The fully masked address nests
        /// every other address.
        /// </summary>
        public bool Nests(Address other)
        {
            return other.m_qualifiedTo > m_qualifiedTo && other.TruncatedTo(m_qualifiedTo).Equals(this);
        }

        public bool EqualsOrNests(Address other)
        {
            return Equals(other) || Nests(other);
        }

        /// <summary>
        /// Lays this address over <paramref name="address"/>: the fields this address sets replace
        /// those of <paramref name="address"/>, its deeper fields are kept. Moves an address found
        /// inside one domain to the same place inside another.
        /// </summary>
        public Address SuperimposeOn(Address address)
        {
            AddressQualification level = m_qualifiedTo >= address.m_qualifiedTo ? m_qualifiedTo : address.m_qualifiedTo;
            return new Address(
                level,
                m_qualifiedTo >= AddressQualification.HostID ? m_hostId : address.m_hostId,
                m_qualifiedTo >= AddressQualification.SubHost ? m_subHost : address.m_subHost,
                m_qualifiedTo >= AddressQualification.Slot ? m_slot : address.m_slot,
                m_qualifiedTo >= AddressQualification.IO ? m_ioStyle : address.m_ioStyle,
                m_qualifiedTo >= AddressQualification.IO ? m_io : address.m_io,
                m_qualifiedTo >= AddressQualification.Component ? m_component : address.m_component);
        }

        /// <summary>
        /// The deepest level down to which both addresses agree; FullyMasked when their hosts
        /// differ.
        /// </summary>
        public static AddressQualification LowestCommonQualification(Address first, Address second)
        {
            AddressQualification deepest = first.m_qualifiedTo <= second.m_qualifiedTo ? first.m_qualifiedTo : second.m_qualifiedTo;
            AddressQualification common = AddressQualification.FullyMasked;
            while (common < deepest && first.TruncatedTo(common + 1).Equals(second.TruncatedTo(common + 1)))
            {
                common++;
            }

            return common;
        }

        private Address TruncatedTo(AddressQualification level)
        {
            return new Address(level, m_hostId, m_subHost, m_slot, m_ioStyle, m_io, m_component);
        }

        public bool Equals(Address other)
        {
            return m_qualifiedTo == other.m_qualifiedTo
                && m_hostId == other.m_hostId
                && m_subHost == other.m_subHost
                && m_slot == other.m_slot
                && m_ioStyle == other.m_ioStyle
                && m_io == other.m_io
                && m_component == other.m_component;
        }

        public override bool Equals(object obj)
        {
            return obj is Address && Equals((Address)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (int)m_qualifiedTo;
                hash = (hash * 397) ^ m_hostId.GetHashCode();
                hash = (hash * 397) ^ m_subHost;
                hash = (hash * 397) ^ m_slot;
                hash = (hash * 397) ^ (int)m_ioStyle;
                hash = (hash * 397) ^ m_io;
                hash = (hash * 397) ^ m_component;
                return hash;
            }
        }

        public static bool operator ==(Address left, Address right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Address left, Address right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            if (IsFullyMasked)
            {
                return FullyMaskedText;
            }

            var text = new StringBuilder(m_hostId.ToString());
            if (m_qualifiedTo >= AddressQualification.SubHost)
            {
                text.Append('.').Append(m_subHost.ToString(CultureInfo.InvariantCulture));
            }

            if (m_qualifiedTo >= AddressQualification.Slot)
            {
                text.Append('.').Append(m_slot.ToString(CultureInfo.InvariantCulture));
            }

            if (m_qualifiedTo >= AddressQualification.IO)
            {
                text.Append('.').Append(StyleLetter(m_ioStyle)).Append(m_io.ToString(CultureInfo.InvariantCulture));
            }

            if (m_qualifiedTo >= AddressQualification.Component)
            {
                text.Append('.').Append(m_component.ToString(CultureInfo.InvariantCulture));
            }

            return text.ToString();
        }

        public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.Default)
        {
            return ToDecoratedString(NetManager.Instance, flags);
        }

        /// <summary>
        /// The text form, followed by the domain's full name in brackets when
        /// <see cref="DecoratedStringFlags.Name"/> is set and the name is known; with
        /// <see cref="DecoratedStringFlags.IdOnly"/> only the text form.
        /// </summary>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            string text = ToString();
            if (IsFullyMasked || netManager == null || flags.HasBitFlag(DecoratedStringFlags.IdOnly)
                || !flags.HasBitFlag(DecoratedStringFlags.Name))
            {
                return text;
            }

            DomainName name = netManager.Domains.Lookup(this);
            return name == DomainName.Blank ? text : text + " (" + name + ")";
        }

        public static Address Parse(string text)
        {
            Address address;
            if (!TryParse(text, out address))
            {
                throw new FormatException("Not an address: '" + text + "'");
            }

            return address;
        }

        /// <summary>
        /// Reads the form <see cref="ToString"/> writes. Anything else (a domain name, for
        /// instance) gives false and the fully masked address.
        /// </summary>
        public static bool TryParse(string text, out Address address)
        {
            address = FullyMasked;
            if (text == null)
            {
                return false;
            }

            text = text.Trim();
            if (text == FullyMaskedText)
            {
                return true;
            }

            string[] fields = text.Split('.');
            if (fields.Length > (int)AddressQualification.Component)
            {
                return false;
            }

            HostID hostId;
            if (!HostID.TryParse(fields[0], out hostId))
            {
                return false;
            }

            ushort subHost = 0, slot = 0, io = 0, component = 0;
            IoStyle ioStyle = IoStyle.None;
            if ((fields.Length > 1 && !TryParseNumber(fields[1], out subHost))
                || (fields.Length > 2 && !TryParseNumber(fields[2], out slot))
                || (fields.Length > 3 && (fields[3].Length < 2 || !TryParseStyle(fields[3][0], out ioStyle)
                    || !TryParseNumber(fields[3].Substring(1), out io)))
                || (fields.Length > 4 && !TryParseNumber(fields[4], out component)))
            {
                return false;
            }

            address = new Address((AddressQualification)fields.Length, hostId, subHost, slot, ioStyle, io, component);
            return true;
        }

        private static bool TryParseNumber(string text, out ushort value)
        {
            return ushort.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        private static char StyleLetter(IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.Source:
                    return 'S';
                case IoStyle.Destination:
                    return 'D';
                case IoStyle.Any:
                    return 'A';
                default:
                    return 'N';
            }
        }

        private static bool TryParseStyle(char letter, out IoStyle ioStyle)
        {
            switch (letter)
            {
                case 'S':
                    ioStyle = IoStyle.Source;
                    return true;
                case 'D':
                    ioStyle = IoStyle.Destination;
                    return true;
                case 'A':
                    ioStyle = IoStyle.Any;
                    return true;
                case 'N':
                    ioStyle = IoStyle.None;
                    return true;
                default:
                    ioStyle = IoStyle.None;
                    return false;
            }
        }
    }
}

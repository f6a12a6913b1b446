using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Identifies one host (a node) of the network. Two ids are equal when their values are equal;
    /// the default value (<see cref="Default"/>) is the unset id, which no host carries.
    /// </summary>
    [DataContract(Name = "HostID")]
    [Serializable]
    public struct HostID : IEquatable<HostID>, IComparable<HostID>, INetDecoratable
    {
        /// <summary>
        /// The unset id: what a failed resolution or an unknown host gives.
        /// </summary>
        public static readonly HostID Default = default(HostID);

        [DataMember(Name = "Value")]
        private uint m_value;

        public HostID(uint value)
        {
            m_value = value;
        }

        /// <summary>
        /// True for every id but the unset one.
        /// </summary>
        public bool IsSet
        {
            get { return m_value != 0; }
        }

        /// <summary>
        /// The id's number.
        /// </summary>
        public uint Value
        {
            get { return m_value; }
        }

        public bool Equals(HostID other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is HostID && Equals((HostID)obj);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public int CompareTo(HostID other)
        {
            return m_value.CompareTo(other.m_value);
        }

        public static bool operator ==(HostID left, HostID right)
        {
            return left.m_value == right.m_value;
        }

        public static bool operator !=(HostID left, HostID right)
        {
            return left.m_value != right.m_value;
        }

        /// <summary>
        /// Eight hexadecimal digits, the form <see cref="TryParse"/> reads back.
        /// </summary>
        public override string ToString()
        {
            return m_value.ToString("X8", CultureInfo.InvariantCulture);
        }

        public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.Default)
        {
            return ToDecoratedString(NetManager.Instance, flags);
        }

        /// <summary>
        /// The id, followed by the host's name in brackets when <see cref="DecoratedStringFlags.Name"/>
        /// or <see cref="DecoratedStringFlags.ShowHostName"/> is set and the host is known; with
        /// <see cref="DecoratedStringFlags.IdOnly"/> only the id.
        /// </summary>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            string id = ToString();
            if (flags.HasBitFlag(DecoratedStringFlags.IdOnly) || netManager == null
                || !(flags.HasBitFlag(DecoratedStringFlags.Name) || flags.HasBitFlag(DecoratedStringFlags.ShowHostName)))
            {
                return id;
            }

            var host = netManager.Domains.GetDomain(new Address(this));
            return host == null || string.IsNullOrEmpty(host.Name) ? id : id + " (" + host.Name + ")";
        }

        /// <summary>
        /// Reads the hexadecimal form <see cref="ToString"/> writes (an optional "0x" prefix is
        /// accepted).
        /// </summary>
        internal static bool TryParse(string text, out HostID hostId)
        {
            hostId = Default;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            string digits = text.Trim();
            if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                digits = digits.Substring(2);
            }

            uint value;
            if (digits.Length == 0 || digits.Length > 8
                || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            hostId = new HostID(value);
            return true;
        }
    }
}

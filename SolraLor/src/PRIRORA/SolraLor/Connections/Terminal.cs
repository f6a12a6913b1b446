using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// A port of a host that connections start or end at. Equal when host and port are.
    /// </summary>
    [DataContract(Name = "Terminal")]
    public struct Terminal : IEquatable<Terminal>, INetDecoratable
    {
        [DataMember(Name = "HostID")]
        private HostID m_hostId;

        [DataMember(Name = "Port")]
        private short m_port;

        public Terminal(HostID hostId, short port)
        {
            m_hostId = hostId;
            m_port = port;
        }

        public HostID HostID
        {
            get { return m_hostId; }
        }

        public short Port
        {
            get { return m_port; }
        }

        public bool Equals(Terminal other)
        {
            return m_hostId == other.m_hostId && m_port == other.m_port;
        }

        public override bool Equals(object obj)
        {
            return obj is Terminal && Equals((Terminal)obj);
        }

        public override int GetHashCode()
        {
            return (m_hostId.GetHashCode() * 397) ^ m_port;
        }

        public static bool operator ==(Terminal left, Terminal right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Terminal left, Terminal right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Host id and port, as in <c>0000002A:1</c>.
        /// </summary>
        public override string ToString()
        {
            return m_hostId + ":" + m_port.ToString(CultureInfo.InvariantCulture);
        }

        public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.Default)
        {
            return ToDecoratedString(NetManager.Instance, flags);
        }

        /// <summary>
        /// The host decorated as <see cref="HostID.ToDecoratedString(NetManager, DecoratedStringFlags)"/>
        /// does it, then the port.
        /// </summary>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return m_hostId.ToDecoratedString(netManager, flags) + ":" + m_port.ToString(CultureInfo.InvariantCulture);
        }
    }
}

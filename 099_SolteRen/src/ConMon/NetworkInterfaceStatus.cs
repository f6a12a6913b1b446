/*
 * Holds one network interface's MAC address, status flags, IP address, mask, gateway, DNS server
 * and link speed. The private constructor and Reset set the same empty values: no MAC, no flags,
 * IPAddress.Any for every address and a speed of 0. The shared None instance carries these values.
 * The message constructor starts from them and overwrites them only when the message holds an
 * interface at the given index. Equals compares all seven fields.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
    public class NetworkInterfaceStatus : IEquatable<NetworkInterfaceStatus>
    {
        /// <summary>
        /// The values are bit masks and a status may combine several of them; for example, 3 is Up
        /// together with Static.
        /// </summary>
        public enum Flags
        {
            None = 0,
            Up = 1,
            Static = 2,
            LinkLocalDisabled = 8,
            LinkLocalDelayed = 16,
            DhcpDisabled = 32,
        }

        private PhysicalAddress m_macAddress;
        private Flags m_statusFlags;
        private IPAddress m_ipAddress;
        private IPAddress m_netMask;
        private IPAddress m_gateway;
        private IPAddress m_dnsServer;
        private uint m_linkSpeedMbps;

        /// <summary>
        /// The MAC address is copied as exactly this many bytes.
        /// </summary>
        public static int MacAddressSize = 6;
        /// <summary>
        /// The shared empty instance; IpAddressIsDefault is true for each of its addresses.
        /// </summary>
        public static NetworkInterfaceStatus None = new NetworkInterfaceStatus();

        private NetworkInterfaceStatus()
        {
            m_macAddress = PhysicalAddress.None;
            m_statusFlags = Flags.None;
            m_ipAddress = IPAddress.Any;
            m_netMask = IPAddress.Any;
            m_gateway = IPAddress.Any;
            m_dnsServer = IPAddress.Any;
            m_linkSpeedMbps = 0;
        }

        /// <summary>
        /// Reads the interface at the given index of an interface status message; an index the
        /// message does not hold gives the values of None.
        /// </summary>
        internal unsafe NetworkInterfaceStatus(int index, conmon_message_body_t* body, ushort bodyMaxSize)
            : this()
        {
            // The int index is cast to ushort for the native lookup.
            conmon_fenrovo_interface* networkInterface = Module1.conmon_fenrovo_interface_status_interface_at_index(body, (ushort)index);
            if (networkInterface == null)
            {
                // The object returned here is separate from None, so Equals, not a reference
                // comparison, is what matches it to None.
                return;
            }

            byte[] macAddress = new byte[MacAddressSize];
            // Six bytes are copied out of native memory into a managed array before
            // PhysicalAddress takes them.
            Marshal.Copy((IntPtr)Module1.conmon_fenrovo_interface_get_mac_address(networkInterface, body), macAddress, 0, MacAddressSize);
            m_macAddress = new PhysicalAddress(macAddress);
            // The flags are cast as they come, so bits with no name in Flags are kept.
            m_statusFlags = (Flags)Module1.conmon_fenrovo_interface_get_flags(networkInterface, body);
            // Addresses are in network order, as IPAddress takes them.
            m_ipAddress = new IPAddress(Module1.conmon_fenrovo_interface_get_ip_address(networkInterface, body));
            m_netMask = new IPAddress(Module1.conmon_fenrovo_interface_get_netmask(networkInterface, body));
            m_gateway = new IPAddress(Module1.conmon_fenrovo_interface_get_gateway(networkInterface, body));
            m_dnsServer = new IPAddress(Module1.conmon_fenrovo_interface_get_dns_server(networkInterface, body));
            m_linkSpeedMbps = Module1.conmon_fenrovo_interface_get_link_speed(networkInterface, body);
        }

        #region Properties
        public PhysicalAddress MacAddress
        {
            get { return this.m_macAddress; }
        }

        public bool IsUp
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return ((this.m_statusFlags & Flags.Up) != 0); }
        }

        public bool IsStatic
        {
            // Shifting right by one and masking tests bit 1, which is the Static value 2. This is
            // the same result as HasStatusFlag(Flags.Static).
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (((int)this.m_statusFlags >> 1) & 1) != 0; }
        }

        public Flags StatusFlags
        {
            get { return this.m_statusFlags; }
        }

        public IPAddress IpAddress
        {
            get { return this.m_ipAddress; }
        }

        public IPAddress NetMask
        {
            get { return this.m_netMask; }
        }

        public IPAddress Gateway
        {
            get { return this.m_gateway; }
        }

        public IPAddress DnsServer
        {
            get { return this.m_dnsServer; }
        }

        public uint LinkSpeedMbps
        {
            get { return this.m_linkSpeedMbps; }
        }
        #endregion

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasStatusFlag(Flags flag)
        {
            // Gives true when any bit of flag is set, so a combined mask such as Up | Static
            // matches if either bit is set. Flags.None always gives false.
            return ((m_statusFlags & flag) != Flags.None);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool IpAddressIsDefault(IPAddress ipAddress)
        {
            // Compares against IPAddress.Any, the value every address starts from.
            return (ipAddress.Equals(IPAddress.Any));
        }

        /// <summary>
        /// Puts back the same values as the private constructor, so a reset object equals None.
        /// </summary>
        public void Reset()
        {
            m_macAddress = PhysicalAddress.None;
            m_statusFlags = Flags.None;
            m_ipAddress = IPAddress.Any;
            m_netMask = IPAddress.Any;
            m_gateway = IPAddress.Any;
            m_dnsServer = IPAddress.Any;
            m_linkSpeedMbps = 0;
        }

        /// <summary>
        /// None prints as "[Down,0Mbps,dyn IP:…" with each address shown as IPAddress.Any and an
        /// empty MAC. "static" appears only when the Static bit is set.
        /// </summary>
        public override string ToString()
        {
            string statusFlags = ((m_statusFlags & Flags.Up) != 0) ? "Up" : "Down";
            string dhcpFlags = (((int)m_statusFlags >> 1) & 1) != 0 ? "static" : "dyn";

            string formatString = "[{0},{1}Mbps,{2} IP:{3},NM:{4},GW:{5},DNS:{6},MAC:{7}]";
            return string.Format(formatString, statusFlags, m_linkSpeedMbps, dhcpFlags, m_ipAddress, m_netMask, m_gateway, m_dnsServer, m_macAddress);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(NetworkInterfaceStatus other)
        {
            // Null gives false before the reference check is made.
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // The addresses and the MAC compare by value through their own Equals, so two objects
            // read separately from the same data are equal.
            return (m_macAddress.Equals(other.m_macAddress) &&
                m_statusFlags == other.m_statusFlags &&
                m_ipAddress.Equals(other.m_ipAddress) &&
                m_netMask.Equals(other.m_netMask) &&
                m_gateway.Equals(other.m_gateway) &&
                m_dnsServer.Equals(other.m_dnsServer) &&
                m_linkSpeedMbps == other.m_linkSpeedMbps);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return this.Equals(obj as NetworkInterfaceStatus);
        }
    }
}

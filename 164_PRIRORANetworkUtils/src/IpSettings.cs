namespace PRIRORA.NetworkUtils
{
    public class IpSettings
    {
        /// <summary>
        /// Placeholder for address fields that have no value. The subnet check skips any pair in
        /// which either address equals this text.
        /// </summary>
        public const string DefaultSettingsIpAddress = "0.0.0.0";

        public bool IpEnabled { get; set; }
        public string IpAddr { get; set; }
        /// <summary>
        /// Set to the same string as IpAddr by the address constructor and copied separately, so
        /// the two can differ once either is assigned.
        /// </summary>
        public string UnvalidatedIpAddress { get; set; }
        public string NetMask { get; set; }
        public string DnsAddrs { get; set; }
        public string Gateway { get; set; }
        public bool DhcpMode { get; set; }
        public bool HasAutomaticPrivateIpAddr { get; set; }
        public bool HasMultipleIpAddresses { get; set; }
        public bool HasIpAddressConflict { get; set; }

        public IpSettings(string ipAddr)
        {
            IpEnabled = false;
            IpAddr = ipAddr;
            UnvalidatedIpAddress = ipAddr;
            NetMask = DefaultSettingsIpAddress;
            DnsAddrs = DefaultSettingsIpAddress;
            Gateway = DefaultSettingsIpAddress;
            DhcpMode = false;
            HasAutomaticPrivateIpAddr = false;
            HasMultipleIpAddresses = false;
            HasIpAddressConflict = false;
        }

        public IpSettings(IpSettings other)
        {
            IpEnabled = other.IpEnabled;
            IpAddr = other.IpAddr;
            UnvalidatedIpAddress = other.UnvalidatedIpAddress;
            NetMask = other.NetMask;
            DnsAddrs = other.DnsAddrs;
            Gateway = other.Gateway;
            DhcpMode = other.DhcpMode;
            HasAutomaticPrivateIpAddr = other.HasAutomaticPrivateIpAddr;
            HasMultipleIpAddresses = other.HasMultipleIpAddresses;
            HasIpAddressConflict = other.HasIpAddressConflict;
        }

        public bool StaticMode()
        {
            return !DhcpMode;
        }

        /// <summary>
        /// Null or a different runtime type gives false. Otherwise all ten properties must match,
        /// with strings compared by value.
        /// </summary>
        public bool Equals(IpSettings other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            return Equals(IpEnabled, other.IpEnabled)
                   && Equals(IpAddr, other.IpAddr)
                   && Equals(UnvalidatedIpAddress, other.UnvalidatedIpAddress)
                   && Equals(NetMask, other.NetMask)
                   && Equals(DnsAddrs, other.DnsAddrs)
                   && Equals(Gateway, other.Gateway)
                   && Equals(DhcpMode, other.DhcpMode)
                   && Equals(HasAutomaticPrivateIpAddr, other.HasAutomaticPrivateIpAddr)
                   && Equals(HasMultipleIpAddresses, other.HasMultipleIpAddresses)
                   && Equals(HasIpAddressConflict, other.HasIpAddressConflict);
        }

        public override bool Equals(object other)
        {
            if (other == this)
                return true;
            return Equals(other as IpSettings);
        }

        /// <summary>
        /// Hashes only IpAddr and DnsAddrs, both of which Equals compares. The result is IpAddr's
        /// hash times 18 plus the DnsAddrs hash.
        /// </summary>
        public override int GetHashCode()
        {
            var primary = IpAddr.GetHashCode();
            return primary + primary*17 + DnsAddrs.GetHashCode();
        }

        /// <summary>
        /// One-line summary for traces. It shows UnvalidatedIpAddress as Addrs and leaves IpAddr
        /// out.
        /// </summary>
        public override string ToString()
        {
            return $"DHCP={DhcpMode} En={IpEnabled} Addrs={UnvalidatedIpAddress} Mask={NetMask} Gw={Gateway} DNS={DnsAddrs} APIPA={HasAutomaticPrivateIpAddr} MultiIPs={HasMultipleIpAddresses} IPConflict={HasIpAddressConflict}";
        }
    }
}

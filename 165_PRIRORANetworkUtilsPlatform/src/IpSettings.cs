/*
 * Holds one adapter's IP configuration as plain strings and flags, with value equality over all
 * ten properties so that a freshly read snapshot can be compared with a stored one. One
 * constructor fills in defaults around a given address, and a copy constructor duplicates another
 * snapshot. ToString gives the one-line form that the change traces print for old and new
 * settings.
 */
using System;

namespace PRIRORA.NetworkUtils.Platform
{
    public class IpSettings {
        public const String DefaultSettingsIpAddress = "0.0.0.0";
        public const String DefaultStaticIpAddress = "192.168.1.253";
        public const String DefaultStaticSubnetMaskAddress = "255.255.255.0";
        public const String LiveMainDspIpAddr = "198.51.100.1";
        public const String LiveDspAdapterIpAddr = "198.51.100.0";
        public const String LiveDspAdapterSubnetMask = "255.255.0.0";


        /// <summary>
        /// IpAddr and UnvalidatedIpAddress both start as the given address. Mask, DNS and gateway
        /// start as DefaultSettingsIpAddress, and every flag starts false, so a new instance is in
        /// static mode.
        /// </summary>
        public IpSettings(String ipAddr) {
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

        /// <summary>
        /// Copies all ten properties one by one. Later reassignments of other's properties do not
        /// reach this copy, because strings are immutable.
        /// </summary>
        public IpSettings(IpSettings other) {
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

        public Boolean IpEnabled { set; get; }

        public String IpAddr { set; get; }

        public String UnvalidatedIpAddress { set; get; }

        public String NetMask { set; get; }

        public String DnsAddrs { set; get; }

        public String Gateway { set; get; }

        // False if this adapter is setup to use static IP addresses (what the
        // user wants). True means that this adapter is set up to use DHCP.
        public Boolean DhcpMode { set; get; }

        // This adapter has been assigned an APIPA, although the adapter is set for
        // static IP.
        public Boolean HasAutomaticPrivateIpAddr { set; get; }

        public Boolean HasMultipleIpAddresses { set; get; }

        public Boolean HasIpAddressConflict { set; get; }

        /// <summary>
        /// Simply the inverse of DhcpMode; no separate state backs static mode.
        /// </summary>
        public Boolean StaticMode() {
            return !DhcpMode;
        }
        
        // Checks for value equality
        public bool Equals(IpSettings other) {
            // A null argument compares as unequal instead of throwing.
            if (other == null)
                return false;

            // This is an exact type check, so an instance of a derived type never equals a base
            // instance, even when every value matches.
            if (other.GetType() != GetType())
                return false;

            // Static Object.Equals is used for each property, so two null strings count as equal
            // and a null on only one side counts as a difference.
            if (!Equals(IpEnabled, other.IpEnabled))
                return false;

            if (!Equals(IpAddr, other.IpAddr))
                return false;

            if (!Equals(UnvalidatedIpAddress, other.UnvalidatedIpAddress))
                return false;

            if (!Equals(NetMask, other.NetMask))
                return false;

            if (!Equals(DnsAddrs, other.DnsAddrs))
                return false;

            if (!Equals(Gateway, other.Gateway))
                return false;

            if (!Equals(DhcpMode, other.DhcpMode))
                return false;

            if (!Equals(HasAutomaticPrivateIpAddr, other.HasAutomaticPrivateIpAddr))
                return false;

            if (!Equals(HasMultipleIpAddresses, other.HasMultipleIpAddresses))
                return false;

            if (!Equals(HasIpAddressConflict, other.HasIpAddressConflict))
                return false;

            return true;
        }

        // Checks for reference equality first, then for value equality
        public override bool Equals(Object other) {
            // We are comparing by reference, not by value here.
            if (Object.ReferenceEquals(other, this))
                return true;

            // An argument that is not an IpSettings becomes null through the as cast and so
            // compares unequal.
            return Equals(other as IpSettings);
        }

        /// <summary>
        /// Hashes only IpAddr and DnsAddrs. Objects that are equal under Equals share both values,
        /// so their hashes match. The result is 18·x + h(DNS) with wrap-around; for example, x = 2
        /// and h(DNS) = 5 give 2 + (34 + 5) = 41.
        /// </summary>
        public override int GetHashCode() {
            int x = IpAddr.GetHashCode();
            return x + (x * 17 + DnsAddrs.GetHashCode());
        }

        // Debug info format.
        public override String ToString() {
            // Prints UnvalidatedIpAddress rather than IpAddr, so two snapshots that differ only in
            // IpAddr print the same.
            return
                $"DHCP={DhcpMode} " +
                $"En={IpEnabled} " +
                $"Addrs={UnvalidatedIpAddress} " +
                $"Mask={NetMask} " +
                $"Gw={Gateway} " +
                $"DNS={DnsAddrs} " +
                $"APIPA={HasAutomaticPrivateIpAddr} " +
                $"MultiIPs={HasMultipleIpAddresses} " +
                $"IPConflict={HasIpAddressConflict}";
        }
    }
}

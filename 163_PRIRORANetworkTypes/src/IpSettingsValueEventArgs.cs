/*
 * Holds one adapter's IP configuration as a serializable payload with value equality: connection
 * name, address mode, address, subnet mask, gateway, error text, adapter identifier and connection
 * order. The constructor gives every field except NetAdapterIdString a default, and the three
 * address fields start as the any-address text. Equals and GetHashCode both leave out
 * ConnectionName and NetAdapterIdString.
 */
using ProtoBuf;
using System;
using System.Net;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class IpSettingsValueEventArgs : ValueEventArgs
    {
        public IpSettingsValueEventArgs()
        {
            this.ConnectionName = "Unknown";
            this.ConfigurationErrorString = "";
            this.Mode = AdapterAddressMode.Dhcp;
            this.IpAddress = m_defaultIpAddrStr;
            this.SubnetMask = m_defaultIpAddrStr;
            this.Gateway = m_defaultIpAddrStr;
            this.UniqueAdapterIdentifier = "Unknown";
            this.ExternalConnectionOrder = 0;
        }

        [ProtoMember(1)]
        [DataMember]
        public String ConnectionName { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public AdapterAddressMode Mode { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public string IpAddress { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public string SubnetMask { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public string Gateway { get; set; }

        [ProtoMember(6)]
        [DataMember]
        [Obsolete("Obsolete after the new NIC development. Not included Equals() and GetHasCode(). Kept in place for legacy")]
        public string NetAdapterIdString { get; set; }

        [ProtoMember(7)]
        [DataMember]
        public string ConfigurationErrorString { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public string UniqueAdapterIdentifier { get; set; }

        [ProtoMember(9)]
        [DataMember]
        public Int32 ExternalConnectionOrder { get; set; }

        public bool Equals(IpSettingsValueEventArgs other)
        {
            if (other == null) { return false; }

            if (other.GetType() != GetType()) { return false; }

            // The static object.Equals treats two null strings as equal and one null as unequal,
            // so null fields compare without throwing.
            return Equals(IpAddress, other.IpAddress)
                   && Equals(SubnetMask, other.SubnetMask)
                   && Equals(Gateway, other.Gateway)
                   && Equals(ConfigurationErrorString, other.ConfigurationErrorString)
                   && Mode == other.Mode
                   && Equals(UniqueAdapterIdentifier, other.UniqueAdapterIdentifier)
                   && ExternalConnectionOrder == other.ExternalConnectionOrder;
        }

        public override bool Equals(object obj)
        {
            if (obj == this) { return true; }

            return Equals(obj as IpSettingsValueEventArgs);
        }

        /// <summary>
        /// Multiplies the hashes of six of the fields that Equals compares; ExternalConnectionOrder
        /// is left out, and equal objects still hash alike. Any null string among the six makes
        /// this throw NullReferenceException.
        /// </summary>
        public override int GetHashCode()
        {
            return IpAddress.GetHashCode() * SubnetMask.GetHashCode() * Gateway.GetHashCode() * Mode.GetHashCode() *
                   ConfigurationErrorString.GetHashCode() * UniqueAdapterIdentifier.GetHashCode();
        }

        public override String ToString()
        {
            return String.Format("{0} {1} {2} {3} {4} {5}", UniqueAdapterIdentifier, ConnectionName, Mode, IpAddress, SubnetMask, ConfigurationErrorString);
        }
        /// <summary>
        /// The text form of IPAddress.Any, the same for every instance.
        /// </summary>
        private readonly string m_defaultIpAddrStr = IPAddress.Any.ToString();
    }
}

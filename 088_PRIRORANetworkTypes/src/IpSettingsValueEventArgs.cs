/*
 * Event payload describing one network adapter's IP settings as strings plus an addressing mode,
 * serializable by DataContract and protobuf-net. The constructor starts every instance as a DHCP
 * adapter with all three addresses set to the any address and placeholder names. Equals and
 * GetHashCode define value equality over the address fields, mode, error string and adapter
 * identifier, and Equals also compares ExternalConnectionOrder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class IpSettingsValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable
        {
            get { return false; }  // could be, but the payload is not.
        }

        /// <summary>
        /// IPAddress.Any formats as 0.0.0.0. This per-instance field is used only to seed the three
        /// address properties in the constructor.
        /// </summary>
        private readonly string m_defaultIpAddrStr = IPAddress.Any.ToString();

        public IpSettingsValueEventArgs()
        {
            ConnectionName = "Unknown";
            // Starts empty rather than null.
            ConfigurationErrorString = "";
            Mode = AdapterAddressMode.Dhcp;
            IpAddress   = m_defaultIpAddrStr;
            SubnetMask  = m_defaultIpAddrStr;
            Gateway     = m_defaultIpAddrStr;
            UniqueAdapterIdentifier = "Unknown";
            ExternalConnectionOrder = 0;
        }

        [DataMember]
        [ProtoMember(1)]
        public string                  ConnectionName  { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public AdapterAddressMode      Mode            { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string                  IpAddress       { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public string                  SubnetMask      { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string                  Gateway         { get; set; }

        // This property is never included in comparisons, if you
        // care, add it to GetHashCode() and Equals()
        [Obsolete("Obsolete after the new NIC development. Not included Equals() and GetHasCode(). Kept in place for legacy")]
        [DataMember]
        [ProtoMember(6)]
        public string                  NetAdapterIdString {get;set;}  // never included in comparisons.

        [DataMember]
        [ProtoMember(7)]
        public string                  ConfigurationErrorString {get;set;}

        [DataMember]
        [ProtoMember(8)]
        public string                  UniqueAdapterIdentifier { get; set;}

        [DataMember]
        [ProtoMember(9)]
        public int                     ExternalConnectionOrder { get; set;}

        /// <summary>
        /// The runtime types must match exactly. Strings go through the static object.Equals, which
        /// compares string values ordinally and treats two nulls as equal. ConnectionName is not
        /// compared, so two adapters that differ only in display name are equal.
        /// </summary>
        public bool   Equals(IpSettingsValueEventArgs other)
        {
            if (other == null) { return false;}
            if (other.GetType() != GetType()) { return false;}
            return
                 Equals(IpAddress, other.IpAddress)
              && Equals(SubnetMask, other.SubnetMask)
              && Equals(Gateway, other.Gateway)
              && Equals(ConfigurationErrorString, other.ConfigurationErrorString)
              && Mode == other.Mode
              && Equals(UniqueAdapterIdentifier, other.UniqueAdapterIdentifier)
              && ExternalConnectionOrder == other.ExternalConnectionOrder;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public override bool Equals(object obj)
        {
            // Reference equality comes first, then the typed overload through an as cast, which
            // gives false for other types.
            if (obj == this) { return true; }
            return Equals(obj as IpSettingsValueEventArgs);
        }

        /// <summary>
        /// Hash multiplies the field hashes; a null string counts as empty, and one field hashing to
        /// zero makes the whole hash zero. ConnectionName and ExternalConnectionOrder are not included,
        /// which still agrees with Equals.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public override int GetHashCode()
        {
            // Multiplication ignores order, so swapping, for example, the subnet mask and gateway
            // values gives the same hash even though Equals tells the two apart.
            return
                (IpAddress ?? string.Empty).GetHashCode()
                * (SubnetMask ?? string.Empty).GetHashCode()
                * (Gateway ?? string.Empty).GetHashCode()
                * Mode.GetHashCode()
                * (ConfigurationErrorString ?? string.Empty).GetHashCode()
                * (UniqueAdapterIdentifier ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            // The text leaves out Gateway and ExternalConnectionOrder.
            return string.Format("{0} {1} {2} {3} {4} {5}", UniqueAdapterIdentifier, ConnectionName, Mode, IpAddress,
                SubnetMask, ConfigurationErrorString);
        }
    }
}

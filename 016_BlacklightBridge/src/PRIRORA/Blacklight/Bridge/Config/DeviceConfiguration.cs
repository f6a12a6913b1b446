/*
 * Holds one bridged device on a TDM port: its name, port number, and input and output channel
 * configurations. Equality and the hash code cover all four values, which lets the configuration
 * manager tell whether a rebuilt configuration differs from the stored one. The Blacklight channel
 * configuration class shown here does not override Equals, so its instances compare by reference.
 */
using System;

using PRIRORA.DualDomainRouting;

namespace PRIRORA.Blacklight.Bridge.Config
{
    public class DeviceConfiguration : ISpecifiesDualDomainDevice, IEquatable<DeviceConfiguration>
    {
        private readonly string deviceName;
        private readonly int tdmPortNumber;
        private readonly ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsInputConfiguration;
        private readonly ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsOutputConfiguration;

        public DeviceConfiguration(string deviceName, int portNumber,
                                   ISpecifiesDualDomainChannelsConfiguration inputDualDomainChannels,
                                   ISpecifiesDualDomainChannelsConfiguration outputDualDomainChannels)
        {
            this.deviceName = deviceName;
            tdmPortNumber = portNumber;
            dualDomainChannelsInputConfiguration = inputDualDomainChannels;
            dualDomainChannelsOutputConfiguration = outputDualDomainChannels;
        }

        #region ISpecifiesDualDomainBlacklightPortDevice Members

        /// <summary>
        /// Returns a name if a device is digitally connected to a blacklight port - use dual domain configuration.
        /// </summary>
        public string DeviceName => deviceName;

        public int TdmPortNumber => tdmPortNumber;

        public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsInputConfiguration =>
            dualDomainChannelsInputConfiguration;

        public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsOutputConfiguration =>
            dualDomainChannelsOutputConfiguration;

        #endregion

        #region Equals

        /// <summary>
        /// Name equality allows nulls. The static Equals calls also treat two null channel
        /// configurations as equal.
        /// </summary>
        public bool Equals(DeviceConfiguration other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return string.Equals(DeviceName, other.DeviceName)
                && TdmPortNumber == other.TdmPortNumber
                && Equals(DualDomainChannelsInputConfiguration, other.DualDomainChannelsInputConfiguration)
                && Equals(DualDomainChannelsOutputConfiguration, other.DualDomainChannelsOutputConfiguration);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact runtime type, so an instance of a derived type never equals an
            // instance of this type.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DeviceConfiguration) obj);
        }

        public override int GetHashCode()
        {
            // Combines the same four values Equals compares, with null counted as 0 and overflow
            // allowed to wrap. For example, a null name, port 2 and two null channel
            // configurations give 0×397^2 = 2, then 2×397 = 794, then 794×397 = 315218.
            unchecked
            {
                var hashCode = DeviceName?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ TdmPortNumber;
                hashCode = (hashCode * 397) ^
                           (DualDomainChannelsInputConfiguration != null ?
                            DualDomainChannelsInputConfiguration.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^
                           (DualDomainChannelsOutputConfiguration != null ?
                            DualDomainChannelsOutputConfiguration.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion
    }
}

/*
 * Holds one HC device's type, sample rate status and MAC address. CleanAspect updates all three at
 * once and reports whether any of them actually differed. The sample rate object is kept and
 * changed in place through ReplacePage, not replaced.
 */
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;

namespace AudioEngine
{
    internal class NetworkEventArgs
    {
        private HcDeviceType hcDeviceType;
        private readonly XmlFileLayout sampleRateStatus;
        private PhysicalAddress macAddress;

        public NetworkEventArgs(HcDeviceType hcDeviceType, XmlFileLayout sampleRateStatus)
        {
            HcDeviceType = hcDeviceType;
            this.sampleRateStatus = sampleRateStatus;
        }

        public HcDeviceType HcDeviceType
        {
            get { return hcDeviceType; }
            private set { hcDeviceType = value; }
        }

        public XmlFileLayout SampleRateStatus
        {
            get { return sampleRateStatus; }
        }

        public PhysicalAddress MacAddress
        {
            get { return macAddress; }
            private set { macAddress = value; }
        }

        /// <summary>
        /// MacAddress starts null, so the first call with any address reports a change. The
        /// macAddress argument is the receiver of Equals, so it must not be null. Example: the same
        /// type and rate with a new address returns true.
        /// </summary>
        public bool CleanAspect(HcDeviceType hcDeviceType, SampleRate sampleRate, PhysicalAddress macAddress)
        {
            var hasChanged = false;

            if (HcDeviceType != hcDeviceType)
            {
                HcDeviceType = hcDeviceType;
                hasChanged = true;
            }

            if (SampleRateStatus.SampleRate != sampleRate)
            {
                SampleRateStatus.ReplacePage(sampleRate);
                hasChanged = true;
            }

            if (!macAddress.Equals(MacAddress))
            {
                MacAddress = macAddress;
                hasChanged = true;
            }

            return hasChanged;       
        }
    }
}

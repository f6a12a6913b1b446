using System.Net.NetworkInformation;

using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;


namespace AudioEngine
{
    class HcPortStatus
    {

        /// <summary>
        /// The sample rate status object is kept by reference and updated in place, never replaced.
        /// </summary>
        public HcPortStatus(HcDeviceType deviceType, PortSampleRateStatus sampleRateStatus)
        {
            HcDeviceType = deviceType;
            SampleRateStatus = sampleRateStatus;
        }

        /// <summary>
        /// Returns the HC device type for this port
        /// </summary>
        public HcDeviceType HcDeviceType { get; private set; }

        /// <summary>
        /// Returns the raw sample rate status for this port
        /// </summary>
        public PortSampleRateStatus SampleRateStatus { get; }

        /// <summary>
        /// Returns the MAC address of the HC connected on this port
        /// </summary>
        public PhysicalAddress MacAddress { get; private set; }

        /// <summary>
        /// Updates the status of this port
        /// </summary>
        /// <returns>true if status updated</returns>
        public bool Update(HcDeviceType deviceType, SampleRate sampleRate, PhysicalAddress macAddress)
        {
            bool result = false;

            if (HcDeviceType != deviceType)
            {
                HcDeviceType = deviceType;
                result = true;
            }

            // The rate is changed on the shared status object, so anyone holding SampleRateStatus
            // sees the new value.
            if (SampleRateStatus.SampleRate != sampleRate)
            {
                SampleRateStatus.SetSampleRate(sampleRate);
                result = true;
            }

            // The first update with a non-null address always counts as a change because
            // MacAddress starts null.
            if (!macAddress.Equals(MacAddress))
            {
                MacAddress = macAddress;
                result = true;
            }

            // True if any one of the three fields changed.
            return result;
        }

    }
}

/*
 * Holds the HC device type, sample rate status and MAC address reported for one rank and port.
 * Update applies a new report and tells the caller whether anything changed.
 */
using System;
using System.Net.NetworkInformation;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal class HcDeviceStatus
    {
        private HcDeviceType hcDeviceType;

        private readonly HcSampleRateStatus sampleRateStatus;

        private PhysicalAddress macAddress;

        public HcDeviceStatus(HcDeviceType hcDeviceType, HcSampleRateStatus sampleRateStatus)
        {
            HcDeviceType = hcDeviceType;
            this.sampleRateStatus = sampleRateStatus;
        }

        public HcDeviceType HcDeviceType
        {
            get => hcDeviceType;
            private set => hcDeviceType = value;
        }

        public HcSampleRateStatus SampleRateStatus => sampleRateStatus;

        public PhysicalAddress MacAddress
        {
            get => macAddress;
            private set => macAddress = value;
        }

        /// <summary>
        /// Each of the three fields is compared and overwritten on its own; the result is true if
        /// any of them differed, and that decides whether a change event is raised.
        /// </summary>
        public bool Update(HcDeviceType newHcDeviceType, SampleRate newSampleRate, PhysicalAddress newMacAddress)
        {
            bool result = false;
            if (HcDeviceType != newHcDeviceType)
            {
                HcDeviceType = newHcDeviceType;
                result = true;
            }
            // The current rate is nullable, so a fresh status with no rate compares unequal to any
            // new rate, and the first report counts as a change.
            SampleRate? sampleRate = SampleRateStatus.SampleRate;
            if (sampleRate != newSampleRate)
            {
                SampleRateStatus.SetSampleRate(newSampleRate);
                result = true;
            }
            if (!newMacAddress.Equals(MacAddress))
            {
                MacAddress = newMacAddress;
                result = true;
            }
            return result;
        }
    }
}

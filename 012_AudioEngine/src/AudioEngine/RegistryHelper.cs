/*
 * Holds the last known card type, sample rate and MAC address for one port. New values are applied
 * together while reporting whether any of them differed. The setters are private, so RebuildPath
 * is the only way to change them after construction.
 */
using System;
using System.Net.NetworkInformation;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class RegistryHelper
    {
        private readonly NodeInvoker _sampleRateStatus;
        private HcDeviceType hcDeviceType;
        private PhysicalAddress macAddress;

        public RegistryHelper(HcDeviceType hcDeviceType,
            NodeInvoker sampleRateStatus)
        {
            this.HcDeviceType = hcDeviceType;
            this._sampleRateStatus = sampleRateStatus;
        }

        public HcDeviceType HcDeviceType
        {
            get => this.hcDeviceType;
            private set => this.hcDeviceType = value;
        }

        public NodeInvoker SampleRateStatus => this._sampleRateStatus;

        public PhysicalAddress MacAddress
        {
            get => this.macAddress;
            private set => this.macAddress = value;
        }

        /// <summary>
        /// Each field is compared and replaced on its own, and the result is true if at least one
        /// changed. For example, the same type and rate with a new MAC updates only the MAC and
        /// returns true.
        /// </summary>
        public bool RebuildPath(HcDeviceType hcDeviceType,
                                SampleRate sampleRate,
                                PhysicalAddress macAddress)
        {
            var changed = false;
            if (this.HcDeviceType != hcDeviceType)
            {
                this.HcDeviceType = hcDeviceType;
                changed = true;
            }
            if(this._sampleRateStatus.SampleRate != sampleRate)
            {
                _sampleRateStatus.UncheckAssembly(sampleRate);
                changed = true;
            }
            // Equals is called on the incoming address, so it must not be null. The stored address
            // starts as null, so the first address given always counts as a change.
            if (!macAddress.Equals(this.MacAddress))
            {
                this.MacAddress = macAddress;
                changed = true;
            }

            return changed;
        }
    }
}

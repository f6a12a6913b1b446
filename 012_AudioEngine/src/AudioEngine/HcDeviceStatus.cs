using System;
using System.Net.NetworkInformation;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;

namespace AudioEngine {
    /// <summary>
    /// Current status for an actual HC device in the unit.
    /// </summary>
    internal class HcDeviceStatus {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="HcDeviceStatus"/> class.
        /// </summary>
        /// <param name="newHcDeviceType">HC device type.</param>
        /// <param name="newSampleRateStatus">Sample rates supported by both the Dante network and the current card.</param>
        public HcDeviceStatus(HcDeviceType newHcDeviceType, HcSampleRateStatus newSampleRateStatus)
        {
            HcDeviceType = newHcDeviceType;
            // The sample rate status is readonly and only changed in place through SetSampleRate.
            mSampleRateStatus = newSampleRateStatus;
        }
        #endregion

        #region Fields

        private HcDeviceType mHcDeviceType;
        private readonly HcSampleRateStatus mSampleRateStatus;
        private PhysicalAddress mMacAddress;

        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        public HcDeviceType HcDeviceType {
            get {
                return mHcDeviceType;
            }
            private set {
                mHcDeviceType = value;
            }
        }

        /// <summary>
        /// Gets the sample rate status.
        /// </summary>
        public HcSampleRateStatus SampleRateStatus {
            get {
                return mSampleRateStatus;
            }
        }

        /// <summary>
        /// Gets the MAC address.
        /// </summary>
        public PhysicalAddress MacAddress
        {
            get { return mMacAddress; }
            private set { mMacAddress = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Updates the backing device status data.
        /// </summary>
        /// <param name="newHcDeviceType">New type of the device.</param>
        /// <param name="newSampleRate">New sample rate.</param>
        /// <param name="newMacAddress">The new mac address.</param>
        /// <returns>
        ///   <c>true</c> if the backing store was changed; otherwise <c>false</c>.
        /// </returns>
        public bool Update(HcDeviceType newHcDeviceType, SampleRate newSampleRate, PhysicalAddress newMacAddress) {
            bool changed = false;
            if (HcDeviceType != newHcDeviceType) {
                HcDeviceType = newHcDeviceType;
                changed = true;
            }

            if (SampleRateStatus.SampleRate != newSampleRate) {
                SampleRateStatus.SetSampleRate(newSampleRate);
                changed = true;
            }

            // Equals is called on the new address, so the new address must not be null, while a
            // null current address simply counts as changed.
            if (!newMacAddress.Equals(MacAddress)) {
                MacAddress = newMacAddress;
                changed = true;
            }

            return changed;
        }
        #endregion
    }
}

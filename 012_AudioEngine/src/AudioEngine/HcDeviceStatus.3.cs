/*
 * Holds the last reported HcDeviceType and sample rate for one rank and port. The sample rate
 * object is fixed at construction and changed in place through Update, so callers holding
 * SampleRateStatus see new values without fetching it again.
 */
using System;

using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;


namespace AudioEngine
{
    internal class HcDeviceStatus
    {
        public HcDeviceStatus(HcDeviceType deviceType, MutableSampleRateStatus sampleRateStatus)
        {
            HcDeviceType   = deviceType;
            this.sampleRateStatus = sampleRateStatus;
        }

        public HcDeviceType HcDeviceType
        {
            get { return hcDeviceType; }
            private set { hcDeviceType = value; }
        }

        public MutableSampleRateStatus SampleRateStatus
        {
            get { return sampleRateStatus; }
        }

        /// <summary>
        /// Both fields are compared and updated on every call. The result is true if either one
        /// changed; for example, same type with 48 kHz changing to 96 kHz returns true.
        /// </summary>
        public Boolean Update(HcDeviceType deviceType, SampleRate sampleRate)
        {
            Boolean modified = false;

            if (HcDeviceType != deviceType)
            {
                HcDeviceType = deviceType;
                modified             = true;
            }

            if (SampleRateStatus.SampleRate != sampleRate)
            {
                SampleRateStatus.SetSampleRate(sampleRate);
                modified         = true;
            }

            return modified;
        }
        
        private HcDeviceType hcDeviceType;
        private readonly MutableSampleRateStatus sampleRateStatus;
    }
}

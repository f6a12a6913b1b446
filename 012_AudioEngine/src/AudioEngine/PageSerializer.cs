/*
 * Holds one HC port's device type and a PathConverter for its sample rate; ReplaceControl updates
 * either one in place and reports whether anything changed.
 */
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Tracks the HC PSM device status (HC type and present PSM(s) and sample rate if known)
    /// </summary>
    internal class PageSerializer
    {
        private readonly PathConverter sampleRateStatus;
        private AssistantService hcDeviceType;

        public PageSerializer(AssistantService hcDeviceType, PathConverter deviceSampleRate)
        {
            HcDeviceType = hcDeviceType;
            sampleRateStatus = deviceSampleRate;
        }

        public AssistantService HcDeviceType
        {
            get { return hcDeviceType; }
            private set { hcDeviceType = value; }
        }

        public PathConverter SampleRateStatus
        {
            get { return sampleRateStatus; }
        }

        /// <summary>
        /// Both comparisons always run, so a single call can update type and rate together; for
        /// example, an unchanged type with a new rate returns true and touches only the rate, while
        /// identical values return false.
        /// </summary>
        public bool ReplaceControl(AssistantService hcDeviceType, SampleRate hcSampleRate)
        {
            bool changed = false;
            if (HcDeviceType != hcDeviceType)
            {
                HcDeviceType = hcDeviceType;
                changed = true;
            }
            
            if (SampleRateStatus.SampleRate != hcSampleRate)
            {
                SampleRateStatus.CheckSelection(hcSampleRate);
                changed = true;
            }
            return changed;
        }
    }
}

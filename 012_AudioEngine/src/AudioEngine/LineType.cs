/*
 * Pairs a device type with a RegistryOptions object and applies new settings to both, reporting
 * whether either one actually changed.
 */
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
namespace AudioEngine
{
    class LineType
    {
        private HcDeviceType categoryHeader;
        /// <summary>
        /// Readonly, so the object passed to the constructor stays held; LoadActivity updates its
        /// sample rate in place instead of replacing it.
        /// </summary>
        private readonly RegistryOptions containerInstance;
        public LineType(HcDeviceType categoryHeader, RegistryOptions containerInstance)
        {
            HcDeviceType = categoryHeader;
            this.containerInstance = containerInstance;
        }

        public HcDeviceType HcDeviceType
        {
            get { return categoryHeader; }
            private set { categoryHeader = value; }
        }

        public RegistryOptions SampleRateStatus
        {
            get { return containerInstance; }
        }

        /// <summary>
        /// Each value is written only when it differs from the current one, so a false result means
        /// both already matched.
        /// </summary>
        public bool LoadActivity(HcDeviceType categoryHeader, SampleRate containerInstance)
        {
            bool changed = false;
            if (HcDeviceType != categoryHeader)
            {
                HcDeviceType = categoryHeader;
                changed = true;
            }
            if (SampleRateStatus.SampleRate != containerInstance)
            {
                SampleRateStatus.DeployDockingPane(containerInstance);
                changed = true;
            }
            return changed;
        }
    }
}

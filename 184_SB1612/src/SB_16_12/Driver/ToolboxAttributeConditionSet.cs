/*
 * Generic base for driver factories. The constructor of each subclass fixes the
 * DanteDeviceClassification that is reported, and TDevice is reported as the DeviceType.
 */
#region Using Directives
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
#endregion

namespace SB_16_12.Driver
{
    internal abstract class ToolboxAttributeConditionSet<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification deviceClassfication;

        protected ToolboxAttributeConditionSet(DanteDeviceClassification deviceClassfication)
        {
            this.deviceClassfication = deviceClassfication;
        }

        public override DanteDeviceClassification DeviceClassification => this.deviceClassfication;

        /// <summary>
        /// TDevice has no constraint, so any type argument is accepted.
        /// </summary>
        public override System.Type DeviceType => typeof(TDevice);
    }
}

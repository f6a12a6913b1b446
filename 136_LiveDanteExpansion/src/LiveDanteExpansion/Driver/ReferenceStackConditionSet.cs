/*
 * Factory that builds ProjectTokenConditionSet drivers: it keeps the classification passed in,
 * reports ProjectTokenConditionSet as its device type, and CreateDevice makes one driver per host
 * and index.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver
{
    internal class ReferenceStackConditionSet : DeviceDriverFactory
    {
        /// <summary>
        /// The classification comes from the caller and stays fixed, since the property has only a
        /// getter.
        /// </summary>
        internal ReferenceStackConditionSet(LiveDanteExpansionDeviceClassification deviceClassification)
        {
            DeviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification { get; }

        public override Type DeviceType { get; } = typeof(ProjectTokenConditionSet);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ProjectTokenConditionSet(host, indexOnHost);
        }
    }
}

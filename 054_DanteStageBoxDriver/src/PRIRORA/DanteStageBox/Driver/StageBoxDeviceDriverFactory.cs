/*
 * Generic base for stagebox device driver factories that fixes the reported device type to TDevice
 * and the classification to the value the subclass passes in. CreateDevice, which cannot be
 * overridden further, packs the host and the index on that host into DeviceDriverConstructionArgs.
 * It passes them to CreateStageBoxDevice, the one method each concrete factory must supply.
 */
using System;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{

    /// <summary>
    /// Base for attribute <see cref="DeviceDriverFactory"/>s in Stage Box assembly.
    /// </summary>
    /// <typeparam name="TDevice"><see cref="DeviceDriverFactory"/>.<see cref="DeviceDriverFactory.DeviceType"/>.</typeparam>
    internal abstract class StageBoxDeviceDriverFactory<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected StageBoxDeviceDriverFactory(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public sealed override DanteDeviceClassification DeviceClassification => classification;

        public sealed override Type DeviceType => typeof(TDevice);

        protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return CreateStageBoxDevice(new DeviceDriverConstructionArgs(host, indexOnHost));
        }

        protected abstract DeviceDriverBase CreateStageBoxDevice(DeviceDriverConstructionArgs args);
    }
}

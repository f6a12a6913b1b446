/*
 * Builds drivers for the ZenleLin device kind. The factory keeps the classification handed to its
 * constructor and reports it, names ContextTokenDriveConverter as its device type, and creates one
 * such driver for each host and index the base factory requests.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using PRIRORA.IODevice;

namespace ZenleLin.Driver
{
    internal class ZenleLinDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;
        /// <summary>
        /// Taking only ZenleLinDeviceClassification keeps this factory from being built for the Src
        /// kind.
        /// </summary>
        internal ZenleLinDriverFactory(ZenleLinDeviceClassification classification)
            : base()
        {
            this.classification = classification;
        }
        public override DanteDeviceClassification DeviceClassification => classification;

        /// <summary>
        /// Keep this type in step with the class CreateDevice returns below.
        /// </summary>
        public override Type DeviceType => typeof(ContextTokenDriveConverter);

        /// <summary>
        /// This protected override is the hook the base factory uses to obtain instances; host and
        /// indexOnHost are passed through unchanged.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ContextTokenDriveConverter(host, indexOnHost);
        }
    }
}

/*
 * Works like the ZenleLin factory but for the Src kind. It keeps the Src classification it is
 * given, reports ActivityDesignerDriveConverter as its device type, and builds one such driver for
 * each host and index.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using PRIRORA.IODevice;

namespace ZenleLin.Driver
{
    internal class ZenleLinSrcDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;
        /// <summary>
        /// Accepting only the Src classification type keeps this factory from being paired with the
        /// plain ZenleLin kind.
        /// </summary>
        internal ZenleLinSrcDriverFactory(ZenleLinSrcDeviceClassification classification)
            : base()
        {
            this.classification = classification;
        }
        public override DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType => typeof(ActivityDesignerDriveConverter);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ActivityDesignerDriveConverter(host, indexOnHost);
        }
    }
}

/*
 * A MEF-exported, shared factory for the expansion's drivers: the container injects the
 * classification and resource importer, and CreateDevice builds each driver from the host and
 * index it is given.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver
{
    [Export]
    [Export(typeof(DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class LDEDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification _classification;
        private readonly ResourceImporter _sharedResourceWrapper;

        /// <summary>
        /// Private, so only the container builds this factory, through reflection.
        /// </summary>
        [ImportingConstructor]
        private LDEDeviceDriverFactory(LiveDanteExpansionDeviceClassification classification,
                                        ResourceImporter sharedResourceWrapper)
        {
            _classification = classification;
            _sharedResourceWrapper = sharedResourceWrapper;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return _classification; }
        }

        /// <summary>
        /// Names the same type that CreateDevice instantiates.
        /// </summary>
        public override Type DeviceType
        {
            get { return typeof(LDEDeviceDriver); }
        }

        /// <summary>
        /// Host and index pass through unchanged; only the resource wrapper comes from factory
        /// state.
        /// </summary>
        protected override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, UInt16 indexOnHost)
        {
            return new LDEDeviceDriver(host, indexOnHost, _sharedResourceWrapper);
        }
    }
}

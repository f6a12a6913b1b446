/*
 * Exports a shared MEF factory that builds LiveDanteExpansionDeviceDriver instances, plus an empty
 * loader for ILiveDanteExpansionInitComponent. The container fills the classification and resource
 * importer into the private importing constructor. The factory keeps both, returns the
 * classification as its DeviceClassification, and hands the importer to every driver it creates.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.Driver
{
    /// <summary>
    ///     The device type "factory" used for constructing device instances.
    /// </summary>
    [Export]
    [Export(typeof (DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification deviceClassification;
        private readonly ResourceImporter resourceImporter;

        /// <summary>
        /// The constructor is private, so instances come only from the container. With
        /// CreationPolicy.Shared, one instance answers both exports.
        /// </summary>
        [ImportingConstructor]
        private LiveDanteExpansionDeviceDriverFactory(
            LiveDanteExpansionDeviceClassification deviceClassification,
            ResourceImporter resourceImporter)
        {
            this.deviceClassification = deviceClassification;
            this.resourceImporter = resourceImporter;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        public override Type DeviceType
        {
            get { return typeof (LiveDanteExpansionDeviceDriver); }
        }

        protected override ContextLayoutRegistryTree CreateDevice(
            ActionCollectionRegistryTree host, ushort indexOnHost)
        {
            // Each call builds a new driver, and host and index pass through unchanged.
            return new LiveDanteExpansionDeviceDriver(host, indexOnHost, resourceImporter);
        }
    }

    /// <summary>
    /// Exported under the base type so the container can find it. Its body is empty, so all its
    /// behaviour comes from NodeStreamStubLoader.
    /// </summary>
    [Export(typeof (SymbolContextStubLoader))]
    internal sealed class LiveDanteExpansionInitComponentLoader : NodeStreamStubLoader<ILiveDanteExpansionInitComponent>
    {

    }
}

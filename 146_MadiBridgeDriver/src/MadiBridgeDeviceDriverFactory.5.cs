using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Provides the device driver factory implementation for the MADI bridge.
    /// </summary>
    /// <seealso cref="DeviceDriverFactory" />
    [Export]
    [Export(typeof(DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
    {
        /// <summary>
        /// Provides the device classification of the available device driver factory.
        /// </summary>
        private readonly MadiBridgeDeviceClassification deviceClassification;
        /// <summary>
        /// Provides importable dependencies.
        /// </summary>
        private readonly ResourceImporter resourceImporter;

        /// <summary>
        /// Initializes a new instance of the <see cref="MadiBridgeDeviceDriverFactory" /> class.
        /// </summary>
        /// <param name="classification">The device classification.</param>
        /// <param name="resources">The resources.</param>
        [ImportingConstructor]
        private MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification classification, ResourceImporter resources)
        {
            // Both values come from the MEF importing constructor; the factory is shared, so every
            // device it creates gets the same importer.
            deviceClassification = classification;
            resourceImporter = resources;
        }

        /// <seealso cref="DeviceDriverFactory.DeviceClassification"/>
        public override DanteDeviceClassification DeviceClassification
        {
            // Returned as the base classification type the factory contract asks for.
            get { return deviceClassification; }
        }

        /// <seealso cref="DeviceDriverFactory.DeviceType"/>
        public override Type DeviceType
        {
            // Must name the type CreateDevice builds, so the two stay in step.
            get { return typeof(MadiBridgeDeviceDriver); }
        }

        /// <seealso cref="DeviceDriverFactory.CreateDevice"/>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // The host index is passed straight through as the device's instance number on the
            // host.
            return new MadiBridgeDeviceDriver(host, indexOnHost, resourceImporter);
        }
    }
}

/*
 * A shared factory that ties the Generic classification to GenericDanteDeviceDriver. The
 * composition container injects the classification and a ResourceImporter into the constructor.
 * Each CreateDevice call then builds a new driver for the given host and index, handing it that
 * same importer.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace GenericDanteDevice
{
    /// <summary>
    /// <see cref="DeviceDriverFactory"/> for 'GenericDanteDevice'
    /// </summary>
    [Export(typeof(DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class GenericDanteDeviceDriverFactory : DeviceDriverFactory
    {
        readonly DanteDeviceClassification deviceClassification;
        readonly ResourceImporter dependencyInjectionContainer;

        /// <summary>
        /// Importing the concrete GenericDanteDeviceClassification type works because that class
        /// also carries an untyped [Export].
        /// </summary>
        [ImportingConstructor]
        GenericDanteDeviceDriverFactory(GenericDanteDeviceClassification deviceClassification, ResourceImporter dependencyInjectionContainer)
        {
            this.deviceClassification = deviceClassification;
            this.dependencyInjectionContainer = dependencyInjectionContainer;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        public override System.Type DeviceType
        {
            get { return typeof(GenericDanteDeviceDriver); }
        }

        /// <summary>
        /// Every driver this factory creates receives the one ResourceImporter held by the factory.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new GenericDanteDeviceDriver(host, indexOnHost, dependencyInjectionContainer);
        }
    }
}

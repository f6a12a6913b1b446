/*
 * Defines the driver, factory and classification for Dante devices under the provider ID
 * "Generic". MEF builds the classification and factory through their importing constructors. The
 * factory keeps the injected resource importer and passes it to each driver it creates. The driver
 * attaches its audio IO under the audio IO sub-host.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using System;
using PRIRORA.IODevice;

namespace GenericDanteDevice
{
    [DeviceSpecification(0, 0, 0, 0)]
    [DeviceClassification(GenericDanteDeviceClassification.DeviceProviderID, false)]
    sealed class GenericDanteDeviceDriver : DanteDeviceDriver
    {
        /// <summary>
        /// Static, so every driver instance writes to this one trace source.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericDanteDevice", true);
        public override SeverityTraceSource Trace => trace;

        public GenericDanteDeviceDriver(ActionCollectionRegistryTree host, ushort indexOnHost, ResourceImporter resourceImporter)
            : base(host, indexOnHost, resourceImporter)
        {
        }

        protected override bool AttachRoutingDeviceChannelsToAudioDeviceIO(RoutingDevice routingDevice)
        {
            // The using block disposes the builder after the collection is attached, and also if
            // attaching throws.
            using (var builder = new DeferredGenericAudioDeviceIOBuilder(routingDevice))
            {
                BuildAndAttachDeviceIOCollection(SubHostId.AudioIO, builder);
            }
            // Returns true whenever the build does not throw.
            return true;
        }
    }

    class GenericDanteDeviceDriverFactory : DeviceDriverFactory
    {
        readonly DanteDeviceClassification classification;
        readonly ResourceImporter resourceImporter;

        [ImportingConstructor]
        GenericDanteDeviceDriverFactory(GenericDanteDeviceClassification classification, ResourceImporter resourceImporter)
        {
            this.classification = classification;
            this.resourceImporter = resourceImporter;
        }

        public override DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType { get { return typeof(GenericDanteDeviceDriver); } }

        protected override ContextLayoutRegistryTree CreateDevice(ActionCollectionRegistryTree host, ushort indexOnHost)
        {
            // Each call creates a new driver, and every driver gets the same resource importer.
            return new GenericDanteDeviceDriver(host, indexOnHost, resourceImporter);
        }
    }

    sealed class GenericDanteDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// The driver's classification attribute uses this same constant, so the two IDs cannot
        /// drift apart.
        /// </summary>
        public const string DeviceProviderID = "Generic";

        [ImportingConstructor]
        public GenericDanteDeviceClassification() : base(DeviceProviderID) { }
    }
}

/*
 * Provides a generic device driver that accepts any browsed device, plus the composition parts
 * that build it. The container creates one shared classification and one shared factory, injecting
 * the classification and a resource importer into the factory. The factory then builds a new
 * driver for each host and index, handing it that importer. Before integration, the driver takes
 * capabilities from the device settings when they carry them, and uses those for its input and
 * output counts instead of the base counts.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.UtilsLib;

namespace GenericDanteDevice
{
    [DeviceSpecification(512, 512, 0, 0, 0, 0)]
    [DeviceClassification("Generic", false)]
    internal sealed class GenericDanteDeviceDriver : DanteDeviceDriver
    {
        private const ushort MaxChannelCount = 512;

        // Static trace source for debug output
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GenericDanteDevice");
        /// <summary>
        /// Unlike the debug source, this one is fixed at Information level.
        /// </summary>
        private static readonly SeverityTraceSource infoTraceSource = new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);
        

        // Overrides
        public override SeverityTraceSource Trace { get { return traceSource; } }
        public override SeverityTraceSource InfoTrace { get { return infoTraceSource; } }

        public GenericDanteDeviceDriver(IHostsDevices host, ushort index, ResourceImporter resourceImporter)
            : base(host, index, resourceImporter)
        {
            PriroraAssert.Assert(host != null);

        }

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            // Base settings are applied first, so the capabilities captured below are read from
            // settings the base has already processed.
            base.ApplyPreIntegrationSettings(deviceSettings);
            // Settings that do not implement IHasCapabilities leave any earlier capabilities in
            // place, or null if there were none.
            IHasCapabilities hasCapabilities = deviceSettings as IHasCapabilities;
            if (hasCapabilities != null)
            {
                this.capabilities = hasCapabilities.Capabilities;
            }
        }

        protected override Boolean IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Any browsed device is accepted regardless of its properties.
            return true;
        }

        protected override UInt16 GetAudioInputCount()
        {
            // Capabilities are null until pre-integration settings supplied them, so the base
            // count is used until then.
            if (this.capabilities != null)
            {
                return (UInt16)this.capabilities.NumInputs;
            }
            else
            {
                return base.GetAudioInputCount();
            }
        }
        protected override UInt16 GetAudioOutputCount()
        {
            if (this.capabilities != null)
            {
                return (UInt16)this.capabilities.NumOutputs;
            }
            else
            {
                return base.GetAudioOutputCount();
            }
        }


        // Private members
        private Capabilities capabilities;
    }

    /// <summary>
    /// Shared creation gives one factory instance per container for every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceDriverFactory))]
    internal class GenericDanteDeviceDriverFactory : DeviceDriverFactory
    {
        [ImportingConstructor]
        private GenericDanteDeviceDriverFactory(GenericDeviceClassification classification, ResourceImporter resourceImporter)
        {
            this.classification = classification;
            this.resourceImporter = resourceImporter;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return this.classification;
            }
        }

        public override Type DeviceType
        {
            get
            {
                return (typeof(GenericDanteDeviceDriver));
            }
        }

        /// <summary>
        /// Every driver built here receives the same injected resource importer.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return (new GenericDanteDeviceDriver(host, indexOnHost, this.resourceImporter));
        }

        private readonly DanteDeviceClassification classification;
        private readonly ResourceImporter resourceImporter;
    }

    /// <summary>
    /// Exported under its own type so the factory can import it, and as the base classification for
    /// general lookups.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(DanteDeviceClassification))]
    internal sealed class GenericDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// Matches the name given in the driver's DeviceClassification attribute.
        /// </summary>
        public const String Key = "Generic";

        [ImportingConstructor]
        public GenericDeviceClassification()
            : base(Key)
        {

        }
    }

}

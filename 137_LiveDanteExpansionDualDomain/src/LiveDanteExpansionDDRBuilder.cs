/*
 * Connects device-specific pieces to generic routing and streaming base classes through MEF. Each
 * class subclasses a base type, receives its dependencies from the container through a private
 * importing constructor, and passes them to the base unchanged. Three classes are exported under
 * ILiveDanteExpansionInitComponent, so an importer of that contract receives all three together.
 * ServerTypeActivityService is exported under its own type so that BuilderLoaderActivityService
 * can import it as its streams builder. Two classes override a factory hook to supply
 * device-specific objects.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Madi;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// No PartCreationPolicy is set, so the importer's requested policy decides whether this
    /// instance is shared.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class SelectionAttributeActivityService : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Code outside the class cannot call this private constructor with new. The container
        /// calls it through this attribute.
        /// </summary>
        [ImportingConstructor]
        private SelectionAttributeActivityService(ConfiguredLiveDanteExpansionDetector deviceDetector, LocalHostMadiConnectionFactory connectionFactory)
            : base(deviceDetector, connectionFactory)
        {
        }

        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // The remote terminal comes from the host ID alone, through the HostID extension
            // method.
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }

    /// <summary>
    /// Shared plus the bare Export means that, within one container, importers of the concrete type
    /// and importers of the init contract get the same instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [Export]
    internal class PartitionSettingsActivityService : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private PartitionSettingsActivityService(DriveManagerActivityService deviceSource, StreamingNodeBuilder deviceLookup, DeviceDriverLookup driverLookup)
            : base(deviceSource, deviceLookup, driverLookup)
        {
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ServerTypeActivityService : StreamsBuilder
    {
        [ImportingConstructor]
        private ServerTypeActivityService(ISpecifiesLocalHostEnvironment hostEnvironment, LdeProtocols protocolConfiguration)
            : base(hostEnvironment, protocolConfiguration)
        {
        }
    }

    [Export(typeof(IProvidesStaticStreams))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BuilderLoaderActivityService : StaticStreamsProvider
    {
        /// <summary>
        /// The streams builder argument is filled by the shared ServerTypeActivityService export.
        /// </summary>
        [ImportingConstructor]
        private BuilderLoaderActivityService(LiveDanteExpansionDeviceClassification deviceClassification, ServerTypeActivityService streamsBuilder, DriveManagerActivityService dualDomainDevicesProvider)
            : base(deviceClassification, streamsBuilder, dualDomainDevicesProvider)
        {
        }

        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            // Each call builds a new terminal streams builder from the driver and dual-domain
            // configuration passed in.
            return new ToolbarContextActivityService(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }

    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BuilderQueueActivityService : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private BuilderQueueActivityService(StreamingNodeBuilder streamManager, ConfiguredLiveDanteExpansionDetector deviceDetector, ComponentEditorActivityService resourceReporters,
            ConsoleSampleRateStatus versionAvailable)
            : base(streamManager, deviceDetector, resourceReporters, versionAvailable)
        {
        }
    }
}

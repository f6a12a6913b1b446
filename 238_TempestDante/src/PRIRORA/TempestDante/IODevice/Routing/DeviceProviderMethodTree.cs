/*
 * Registers Dante routing sources and destinations against a device's audio channel drivers, and
 * reports each registration through the RegisteredRoutablesAgainstDevice event. When a device is
 * added, it subscribes to the routing host's channel-assignment changes. If the host is already
 * ready, it also registers every mapped input and output channel at once. Later changes go through
 * RegisterChangedRoutables, which may first build the device's routing objects. Both paths turn
 * channels into routables through the imported lookup and record them in the shared
 * DanteIoRegistry singleton.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using ILooksUpAudioRoutablesByChannel = PRIRORA.DanteRouting.IO.ILooksUpAudioRoutablesByChannel;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Because the part is shared, MEF gives one instance to both exported contracts, so every
    /// consumer sees one subscriber list.
    /// </summary>
    [Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
    [Export(typeof(Construction.DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceProviderMethodTree : Construction.DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// MEF fills these fields after construction, so they are still null inside the
        /// constructor.
        /// </summary>
        [Import] private ILooksUpAudioRoutablesByChannel routablesLookup;
        [Import] private IBuildsAudioRoutables routablesBuilder;

        /// <summary>
        /// This is the process-wide singleton, so registrations made here are visible to any code
        /// using DanteIoRegistry.Instance.
        /// </summary>
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        public DeviceProviderMethodTree()
        {
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RoutablesToChannelDriversAutoRegister", System.Diagnostics.SourceLevels.Information);

        private void RegisterInitialRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost)
        {
            PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");
            DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // A host with no driver yet is skipped silently, and no event is raised.
            if (deviceDriver == null)
            {
                return;
            }
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose, 0, "Performing initial registration of routables against audio channel drivers for " + deviceDriver.Name);
            IDanteAudioSource[] sources;
            IDanteAudioDest[] dests;
            using (IProvidesAudioChannelDrivers inputDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // Each key is the routable looked up for a mapped channel, and each value is that
                // channel's first net component. First throws if a channel has no components.
                // ToDictionary throws if two channels resolve to the same routable or one resolves
                // to null.
                var sourceComponents =
                    inputDrivers.RoutingMappedChannels.ToDictionary(
                        LookupAudioSource, io => io.NetComponents.First());
                ioRegistry.Sources.RegisterRange(
                    sourceComponents);
                // The keys are copied to an array before the driver provider is disposed at the
                // end of the using block.
                sources = sourceComponents.Keys.ToArray();
            }
            using (IProvidesAudioChannelDrivers outputDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                var destComponents =
                    outputDrivers.RoutingMappedChannels.ToDictionary(
                        LookupAudioDest, io => io.NetComponents.First());
                ioRegistry.Dests.RegisterRange(
                    destComponents);
                dests = destComponents.Keys.ToArray();
            }
            // The event is raised here even when both arrays are empty, unlike on the
            // changed-assignments path.
            OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
        }

        private void RegisterChangedRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost, DanteDeviceIO[] channelDrivers)
        {
            DanteDotNet.Routing.RoutingDevice routingDevice = danteRoutingDeviceHost.RoutingDevice;
            // This returns early only when the device has valid channels, has no routables built
            // yet, and building them fails. TryBuildRoutingObjects runs only if nothing was built
            // before. A device without valid channels skips building and goes straight on to
            // publishing.
            if (routingDevice.HasValidChannels &&
                !routablesBuilder.HasBuiltAudioRoutablesForDevice(routingDevice) && !routablesBuilder.TryBuildRoutingObjects(routingDevice))
            {
                return;
            }

            DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // Changes are published as Output sources and as Input dests, and each kind goes to
            // its own registry collection.
            IDanteAudioSource[] sources =
                MenuItemCollectionMethodTree.PublishLine(channelDrivers, RoutingAssignerArgs.IoStyle.Output, ioRegistry.Sources,
                    LookupAudioSourceForChannel).ToArray();
            IDanteAudioDest[] dests =
                MenuItemCollectionMethodTree.PublishLine(channelDrivers, RoutingAssignerArgs.IoStyle.Input, ioRegistry.Dests,
                    LookupAudioDestForChannel).ToArray();
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose, 0,
                string.Format(
                    "Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}",
                    deviceDriver.Name, sources.Length, dests.Length));
            // An assignment change that yields no changed source or dest raises no event.
            if (sources.Any() || dests.Any())
            {
                OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
            }
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            DanteRoutingDeviceHost danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // The handler is subscribed whether or not the host is ready, so a host that is not
            // ready yet is handled only through later assignment-change events.
            danteRoutingDeviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

            if (danteRoutingDeviceHost.IsReadyForAudioRouting)
            {
                RegisterInitialRoutables(danteRoutingDeviceHost);
            }
        }

        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -=
                OnRoutingChannelAssignmentsChanged;
        }

        private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // This assumes the sender is the routing host; any other sender makes the cast throw
            // InvalidCastException.
            RegisterChangedRoutables((DanteRoutingDeviceHost) sender, e.ChannelDrivers);
        }

        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
        {
            RegisteredRoutablesAgainstDevice?.Invoke(this, e);
        }

        private IDanteAudioSource LookupAudioSource(DanteDeviceIO deviceIo)
        {
            // The as cast hands null to the lookup when the channel is not a TxChannel.
            return routablesLookup.LookupAudioSource(deviceIo.RoutingChannel as DanteDotNet.Routing.TxChannel);
        }

        private IDanteAudioDest LookupAudioDest(DanteDeviceIO deviceIo)
        {
            return routablesLookup.LookupAudioDest(deviceIo.RoutingChannel as DanteDotNet.Routing.RxChannel);
        }

        private IDanteAudioSource LookupAudioSourceForChannel(SolteRen.Routing.Channel channel)
        {
            // This is a hard cast, so a channel that is not a TxChannel throws
            // InvalidCastException instead of passing null.
            return routablesLookup.LookupAudioSource((DanteDotNet.Routing.TxChannel)channel);
        }

        private IDanteAudioDest LookupAudioDestForChannel(SolteRen.Routing.Channel channel)
        {
            return routablesLookup.LookupAudioDest((DanteDotNet.Routing.RxChannel)channel);
        }
    }
}

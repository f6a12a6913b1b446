/*
 * Registers audio routables against each device's channel drivers as devices are added and
 * removed, and raises RegisteredRoutablesAgainstDevice with the sources and destinations affected.
 * When a device is added, it subscribes to the host's channel-assignment changes. If the host is
 * already ready for routing, an initial pass maps each routing-mapped input and output channel
 * driver to its looked-up routable and that driver's first network component, then stores the
 * pairs in the IO registry. Later assignment changes go through the routable builder and
 * RegistryHelperActivityService.ClonePane, and removing a device unsubscribes the handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;

using Channel = SolteRen.Routing.Channel;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Exported under two contracts with a shared creation policy, so importers of either contract
    /// get the same instance and therefore the same event.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutablesToChannelDriversAutoRegister : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// Set by the composition container after the constructor runs, so these imports cannot be
        /// used inside the constructor.
        /// </summary>
        [Import]
        private DanteIORegistry ioRegistry = null;
        [Import]
        private ILooksUpAudioRoutablesByChannel routableLookup = null;
        [Import]
        private IBuildsAudioRoutables routableBuilder = null;
        
        public RoutablesToChannelDriversAutoRegister()
        {
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(RoutablesToChannelDriversAutoRegister), SourceLevels.Information);

        /// <summary>
        /// For each direction, builds a dictionary keyed by the routable looked up for each channel
        /// driver and registers it. The event is then raised once with both key sets, even if they
        /// are empty. A host with no device driver is skipped with no trace and no event.
        /// </summary>
        private void RegisterInitialRoutables(DanteRoutingDeviceHost host)
        {
            DanteDeviceDriver deviceDriver = host.DeviceDriver;
            if (deviceDriver == null)
            {
                return;
            }
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                string.Format("Performing initial registration of routables against audio channel drivers for {0}",
                    deviceDriver.Name));
            IDanteAudioSource[] sources;
            IDanteAudioDest[] dests;
            using (IProvidesAudioChannelDrivers inputDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // ToDictionary throws if two drivers resolve to the same routable or a lookup
                // yields null, and First throws if a driver has no network components; any of
                // these aborts the pass before the event.
                var sourceComponents = (inputDrivers.RoutingMappedChannels.ToDictionary(LookupSourceForChannelDriver, (channelDriver) => channelDriver.NetComponents.First()));
                ioRegistry.Sources.RegisterRange(sourceComponents);
                // The keys are copied to an array inside the using block, before the driver
                // provider is disposed.
                sources = ((IEnumerable<IDanteAudioSource>)sourceComponents.Keys).ToArray();
            }
            using (IProvidesAudioChannelDrivers outputDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                var destComponents = (outputDrivers.RoutingMappedChannels.ToDictionary(LookupDestForChannelDriver, (channelDriver) => channelDriver.NetComponents.First()));
                ioRegistry.Dests.RegisterRange(destComponents);
                dests = ((IEnumerable<IDanteAudioDest>)destComponents.Keys).ToArray();
            }
            OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
        }

        /// <summary>
        /// Unlike the initial pass, this raises the event only when at least one source or
        /// destination was returned.
        /// </summary>
        private void ProcessChangedChannelAssignments(DanteRoutingDeviceHost host, DanteDeviceIO[] channelDrivers)
        {
            RoutingDevice routingDevice = host.RoutingDevice;
            // Exits only when the device has valid channels, no routables have been built for it,
            // and building them now fails. TryBuildRoutingObjects runs only when both earlier
            // checks pass, and a device without valid channels still goes on.
            if (routingDevice.HasValidChannels && !routableBuilder.HasBuiltAudioRoutablesForDevice(routingDevice) &&
                !routableBuilder.TryBuildRoutingObjects(routingDevice))
            {
                return;
            }
            DanteDeviceDriver deviceDriver = host.DeviceDriver;
            IDanteAudioSource[] sources =
                ((IEnumerable<IDanteAudioSource>)RegistryHelperActivityService.ClonePane(channelDrivers,
                    RoutingAssignerArgs.IoStyle.Input, ioRegistry.Sources, LookupSourceForChannel)).ToArray();
            IDanteAudioDest[] dests =
                ((IEnumerable<IDanteAudioDest>)RegistryHelperActivityService.ClonePane(channelDrivers,
                    RoutingAssignerArgs.IoStyle.Output, ioRegistry.Dests, LookupDestForChannel)).ToArray();
            traceSource.TraceEvent(TraceEventType.Information, 0,
                string.Format(
                    "Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}",
                    deviceDriver.Name, sources.Length, dests.Length));
            if (sources.Any() || dests.Any())
                OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);
            DanteRoutingDeviceHost host = danteDeviceDriver.DanteRoutingDeviceHost;
            // Because it subscribes before the readiness check, a host that is not yet ready gets
            // its routables registered here only through later assignment-change events.
            host.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;
            if (host.IsReadyForAudioRouting)
            {
                RegisterInitialRoutables(host);
            }
        }

        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
        }

        private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The cast assumes the host raises the event itself; a sender of any other type throws
            // InvalidCastException.
            ProcessChangedChannelAssignments((DanteRoutingDeviceHost) sender, e.ChannelDrivers);
        }

        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a NullReferenceException.
            EventHandler<DeviceAudioSourcesAndDestsEventArgs> handler = RegisteredRoutablesAgainstDevice;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Uses as, so a routing channel that is not a TxChannel reaches the lookup as null.
        /// </summary>
        private IDanteAudioSource LookupSourceForChannelDriver(DanteDeviceIO channelDriver)
        {
            return routableLookup.LookupAudioSource(channelDriver.RoutingChannel as TxChannel);
        }

        private IDanteAudioDest LookupDestForChannelDriver(DanteDeviceIO channelDriver)
        {
            return routableLookup.LookupAudioDest(channelDriver.RoutingChannel as RxChannel);
        }

        /// <summary>
        /// Uses a direct cast, so here a channel of the wrong type throws InvalidCastException
        /// instead of passing null.
        /// </summary>
        private IDanteAudioSource LookupSourceForChannel(Channel channel)
        {
            return routableLookup.LookupAudioSource((TxChannel) channel);
        }

        private IDanteAudioDest LookupDestForChannel(Channel channel)
        {
            return routableLookup.LookupAudioDest((RxChannel) channel);
        }
    }
}

/*
 * For each added device driver, builds audio source and destination routables from the
 * routing-mapped input and output channel drivers, registers them in DanteIoRegistry and raises
 * RegisteredRoutablesAgainstDevice with the results. Initial registration runs when a device is
 * added, but only if its routing host is already ready for audio routing. Later changes arrive
 * through RoutingChannelAssignmentsChanged, which is subscribed on add and unsubscribed on remove.
 * Both paths create routables through routableCache, on which DisposeFunction is called once MEF
 * imports are satisfied.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof (DeviceComponentBuilder))]
    [Export(typeof (IRegistersRoutablesAgainstChannelDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutablesToChannelDriversAutoRegister : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// Carries the device driver plus the sources and dests handled in one pass; the initial
        /// pass raises it even when both arrays are empty.
        /// </summary>
        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;
        private readonly SolutionOptionsPartitionOptions routableCache = new SolutionOptionsPartitionOptions();

        private static readonly PRIRORA.Severity.SeverityTraceSource TraceSource =
            new PRIRORA.Severity.SeverityTraceSource("RoutablesToChannelDriversAutoRegister", System.Diagnostics.SourceLevels.Information);

        private void RegisterInitialRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost)
        {
            PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");

            var deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // A host without a driver is skipped silently, so no event is raised for it.
            if (deviceDriver == null)
                return;

            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Performing initial registration of routables against audio channel drivers for " + deviceDriver.Name);
            IDanteAudioSource[] routingAudioSources;
            IDanteAudioDest[] routingAudioDests;
            // The channel driver collection is disposed when the block ends, so the keys are
            // copied into an array inside it.
            using (var audioChannelDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // Keys are the created routables, so two channels yielding the same routable make
                // ToDictionary throw ArgumentException; First() throws if a channel has no
                // NetComponents.
                var routingIoSources = audioChannelDrivers.RoutingMappedChannels.ToDictionary(this.CreateAudioSource, io => io.NetComponents.First());
                DanteIoRegistry.Instance.Sources.RegisterRange(routingIoSources);
                routingAudioSources = routingIoSources.Keys.ToArray();
            }

            using (var audioChannelDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                var routingIoDests = audioChannelDrivers.RoutingMappedChannels.ToDictionary(this.CreateAudioDest, io => io.NetComponents.First());
                DanteIoRegistry.Instance.Dests.RegisterRange(routingIoDests);
                routingAudioDests = routingIoDests.Keys.ToArray();
            }

            OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, routingAudioSources, routingAudioDests));
        }

        /// <summary>
        /// Re-derives routables after an assignment change, and raises the event only if at least
        /// one source or dest results.
        /// </summary>
        private void UpdateRegisteredRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost, DanteDeviceIO[] channelDrivers)
        {
            var lookup = new ChannelRoutableLookup();
            var routingDevice = danteRoutingDeviceHost.RoutingDevice;
            // Devices without valid channels are ignored entirely.
            if (!routingDevice.HasValidChannels)
                return;

            // ChangeCommand fills both lookup dictionaries; on failure, UnregisterXmlFile is tried
            // and, only if it returns true, ChangeCommand is retried once.
            var result = routableCache.ChangeCommand(routingDevice, out lookup.sources, out lookup.dests);
            if (!result)
            {
                if (routableCache.UnregisterXmlFile(routingDevice))
                    result = routableCache.ChangeCommand(routingDevice, out lookup.sources, out lookup.dests);
            }
            if (!result)
                return;

            var deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // ToArray runs the sequence once, so the trace counts and the Any() checks below see
            // the same items.
            var routingSources = ConfigSitePartitionOptions.SaveStream<IDanteAudioSource>(channelDrivers,
                    RoutingAssignerArgs.IoStyle.Sources, DanteIoRegistry.Instance.Sources, lookup.GetSource)
                .ToArray();

            var routingDests = ConfigSitePartitionOptions.SaveStream<IDanteAudioDest>(channelDrivers,
                    RoutingAssignerArgs.IoStyle.Dests, DanteIoRegistry.Instance.Dests, lookup.GetDest)
                .ToArray();

            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                string.Format("Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}",
                    deviceDriver.Name, routingSources.Length, routingDests.Length));

            if (routingSources.Any() || routingDests.Any())
                OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, routingSources, routingDests));
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // Runs after the base handling, once imports have been satisfied.
            routableCache.DisposeFunction();
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);
            var danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // The subscription happens before the readiness check, so a host that is not yet ready
            // gets routables only through later change events.
            danteRoutingDeviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

            if (danteRoutingDeviceHost.IsReadyForAudioRouting)
                RegisterInitialRoutables(danteRoutingDeviceHost);
        }

        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);
            // Only the event subscription is removed here; no registry entries are unregistered in
            // this method.
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
        }

        private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The cast assumes the event is raised by a DanteRoutingDeviceHost; any other sender
            // throws InvalidCastException.
            UpdateRegisteredRoutables((DanteRoutingDeviceHost)sender, e.ChannelDrivers);
        }

        private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
        {
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a NullReferenceException.
            var handler = RegisteredRoutablesAgainstDevice;
            if (handler != null) handler(this, e);
        }

        private IDanteAudioSource CreateAudioSource(DanteDeviceIO deviceIo)
        {
            // The as-cast passes null when the routing channel is not a TxChannel.
            return routableCache.UncheckAssembly(deviceIo.RoutingChannel as TxChannel);
        }

        private IDanteAudioDest CreateAudioDest(DanteDeviceIO deviceIo)
        {
            // The as-cast passes null when the routing channel is not an RxChannel.
            return routableCache.IncreaseSolution(deviceIo.RoutingChannel as RxChannel);
        }

        /// <summary>
        /// ChangeCommand fills these dictionaries, and GetSource and GetDest are then handed to
        /// SaveStream as delegates.
        /// </summary>
        private sealed class ChannelRoutableLookup
        {
            public Dictionary<TxChannel, IDanteAudioSource> sources;
            public Dictionary<RxChannel, IDanteAudioDest> dests;

            internal IDanteAudioSource GetSource(Channel channel)
            {
                // A non-TxChannel argument throws InvalidCastException, and a channel absent from
                // the dictionary throws KeyNotFoundException.
                return this.sources[(TxChannel) channel];
            }

            internal IDanteAudioDest GetDest(Channel channel)
            {
                return dests[(RxChannel) channel];
            }
        }
    }
}

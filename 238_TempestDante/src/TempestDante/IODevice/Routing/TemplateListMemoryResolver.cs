/*
 * Joins Dante device channels into a routing registry and defines MEF parts that react to snapshot
 * loading and to device integration. The extension method filters devices by IO style, takes the
 * registered routables of devices without a routing channel out of the registry, and registers
 * newly generated routables for devices that have one. The buffering requester mirrors the
 * snapshot loader's loading flag and raises an event when it changes. When a device is integrated,
 * one builder registers a terminal and associates every provided signal streamer with it, and the
 * other associates the primary audio streamer with the device's host ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal static class RoutingChannelAssignmentExtensions
    {
        private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

        /// <summary>
        /// Returns the routables for devices whose NetIO style equals ioStyle: first those taken
        /// out of the registry for devices with no routing channel, then those newly registered for
        /// devices with one. Devices of any other style are ignored, and an empty input yields an
        /// empty array.
        /// </summary>
        public static TRoutable[] JoinDirectory<TRoutable>(this DanteDeviceIO[] devicesIO, IoStyle ioStyle, Registry<TRoutable> registry, Func<SolteRen.Routing.Channel, TRoutable> routableGenerator) where TRoutable : class, IRoutable
        {
            // Grouping on channel presence gives at most two keys, true and false; a key is absent
            // when no device falls into that group, hence the empty-sequence fallbacks below.
            var devicesFiltered = devicesIO.Where(deviceIO => deviceIO.NetIO.IOStyle == ioStyle)
                                           .GroupBy(d => d.RoutingChannel != null)
                                           .ToDictionary(g => g.Key, g => g.ToArray());

            TRoutable[] internals;
            {
                var devices = devicesFiltered.TryGetValueOrDefault(false);
                // ToArray forces the lazy iterator here, so its lookups and deregistrations finish
                // before the external pass changes the registry; left lazy, they would run only
                // when the flattened result is enumerated.
                internals = TakeInternalRoutables(devices ?? Enumerable.Empty<DanteDeviceIO>(), registry).ToArray();
            }
            {
                var devices = devicesFiltered.TryGetValueOrDefault(true);
                var externals = RegisterExternalRoutables(devices ?? Enumerable.Empty<DanteDeviceIO>(), registry, routableGenerator);
                return Enumerables.Flatten(internals, externals).ToArray();
            }
        }

        /// <summary>
        /// Registers one generated routable per device against that device's first net component
        /// and returns the routables it registered. Each device needs at least one net component,
        /// or First throws. If the generator returns the same routable for two devices,
        /// Dictionary.Add throws ArgumentException.
        /// </summary>
        private static IEnumerable<TRoutable> RegisterExternalRoutables<TRoutable>(IEnumerable<DanteDeviceIO> devices, Registry<TRoutable> registry, Func<SolteRen.Routing.Channel, TRoutable> routableGenerator) where TRoutable : class, IRoutable
        {
            var builder = new Dictionary<TRoutable, PRIRORA.SolraLor.Domains.Domain>();
            foreach (var device in devices)
            {
                var netComponent = device.NetComponents.First();
                // Used only in the error message below.
                var domainName = registry.DomainsManager.Lookup(netComponent.Address);

                // Deregistering the routable already at this address lets the new one take its
                // place.
                var existingRoutable = registry.GetByAddress(netComponent.Address);
                if (existingRoutable != null)
                {
                    registry.Deregister(existingRoutable);
                }

                var channel = device.RoutingChannel;
                var routable = routableGenerator(channel);

                var routableDomain = registry.GetDomain(routable);
                // A routable whose domain does not equal this net component is logged and skipped,
                // so it is neither registered nor returned, even though the old routable at the
                // address has already been deregistered.
                if (routableDomain != null && !routableDomain.Equals(netComponent))
                {
                    var existingRoutableDomainName = registry.DomainsManager.Lookup(routableDomain.Address);
                    trace.TraceEvent(TraceEventType.Error, 0, "Attempting to register {0} against {1} but is already registered against {2}.", routable, domainName, existingRoutableDomainName);
                    continue;
                }

                builder.Add(routable, netComponent);
            }
            // All accepted pairs are registered in one call after the loop; this method is not an
            // iterator, so the registration happens as soon as it is called, and the returned keys
            // are exactly the routables registered.
            registry.RegisterRange(builder);
            return builder.Keys;
        }

        /// <summary>
        /// Yields, for each device, the routable registered at its first net component's address
        /// and deregisters each one as it is yielded; devices with nothing registered there are
        /// skipped. Nothing runs until the result is enumerated.
        /// </summary>
        private static IEnumerable<TRoutable> TakeInternalRoutables<TRoutable>(IEnumerable<DanteDeviceIO> devices, Registry<TRoutable> registry) where TRoutable : class, IRoutable
        {
            var routables = from device in devices
                            let netComponent = device.NetComponents.First()
                            select registry.GetByAddress(netComponent.Address) into routable
                            where routable != null
                            select routable;

            foreach (var routable in routables)
            {
                registry.Deregister(routable);
                yield return routable;
            }
        }
    }

    [Export(typeof (IRequestsGlobalRenraTroTxBuffering))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
    {
        /// <summary>
        /// Starts false, so no change event fires until the loader first reports that it is
        /// loading.
        /// </summary>
        private bool requestedState;

        [ImportingConstructor]
        private SnapshotLoadingTxBufferingRequester(PRIRORA.RoutingEngine.Snapshotting.SnapshotLoader snapshotLoader)
        {
            // The private setter is reached only through this handler, so the requested state
            // changes only when the loader's loading flag changes.
            snapshotLoader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
        }

        public bool RequestedState
        {
            get { return requestedState; }
            private set
            {
                // Setting the same value does nothing, so listeners hear only real transitions,
                // such as false to true, and never a repeated true.
                if (requestedState == value)
                {
                    return;
                }
                requestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;

        private void OnRequestedStateChanged()
        {
            // Copying the delegate to a local first means that a subscriber removed between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = RequestedStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void HandleIsLoadingSnapshotChanged(object sender, EventArgs e)
        {
            // The cast requires the event to come from a SnapshotLoader; any other sender throws
            // InvalidCastException.
            RequestedState = ((PRIRORA.RoutingEngine.Snapshotting.SnapshotLoader) sender).IsLoadingSnapshot;
        }
    }

    [Export(typeof (PRIRORA.TempestDante.IODevice.Routing.Streaming.IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteAudioSignalStreamerProvider : PRIRORA.TempestDante.IODevice.Routing.Streaming.IProvidesDanteDeviceSignalStreamer
    {
        private PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes signalStreamer;

        [ImportingConstructor]
        private DanteAudioSignalStreamerProvider(PRIRORA.DanteRouting.DanteAudioSignalStreamer signalStreamer)
        {
            // Exposes the imported audio streamer through the general streamer interface.
            SignalStreamer = signalStreamer;
        }

        public PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes SignalStreamer
        {
            get { return signalStreamer; }
            private set { signalStreamer = value; }
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DanteSignalStreamerProviders : InitComponentImporter<PRIRORA.TempestDante.IODevice.Routing.Streaming.IProvidesDanteDeviceSignalStreamer>
    {
        /// <summary>
        /// Projects each imported component to its streamer lazily, so every enumeration runs the
        /// projection over Components again.
        /// </summary>
        public IEnumerable<PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes> ShowDialogAndJoinDirectory
        {
            get { return Components.Select(s => s.SignalStreamer); }
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (PRIRORA.TempestDante.IODevice.Construction.DeviceComponentBuilder))]
    internal sealed class DanteTerminalBuilder : PRIRORA.TempestDante.IODevice.Construction.DeviceComponentBuilder
    {
        private readonly PRIRORA.SolraLor.Connections.DynamicPortsRegistry dynamicPortsRegistry;
        private readonly PRIRORA.TempestDante.CommunicationsProtocol danteCommunicationsProtocol;
        private readonly DanteSignalStreamerProviders danteSignalStreamerProvider;
        private readonly PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalStreamerProvider;

        [ImportingConstructor]
        private DanteTerminalBuilder(PRIRORA.SolraLor.Connections.DynamicPortsRegistry dynamicPortsRegistry, PRIRORA.TempestDante.CommunicationsProtocol danteCommunicationsProtocol, DanteSignalStreamerProviders danteSignalStreamerProvider, PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalStreamerProvider)
        {
            this.dynamicPortsRegistry = dynamicPortsRegistry;
            this.danteCommunicationsProtocol = danteCommunicationsProtocol;
            this.danteSignalStreamerProvider = danteSignalStreamerProvider;
            this.signalStreamerProvider = signalStreamerProvider;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handler runs before the terminal is registered.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            RegisterDanteTerminal(danteDeviceDriver);
        }

        /// <summary>
        /// Builds a terminal for the device, registers it with the dynamic ports registry under the
        /// Dante protocol, and then associates every streamer from the providers with that
        /// terminal; if there are no providers, the terminal is registered with no streamer
        /// associated.
        /// </summary>
        private void RegisterDanteTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var danteTerminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);
            dynamicPortsRegistry.Register(danteTerminal, danteCommunicationsProtocol);

            foreach (var signalStreamer in danteSignalStreamerProvider.ShowDialogAndJoinDirectory)
            {
                signalStreamerProvider.AssociateStreamerWithTerminal(danteTerminal, signalStreamer);
            }
        }
    }

    [Export(typeof (PRIRORA.TempestDante.IODevice.Construction.DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteHostStreamerBuilder : PRIRORA.TempestDante.IODevice.Construction.DeviceComponentBuilder
    {
        private readonly PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalStreamerProvider;
        private readonly PRIRORA.DanteRouting.DanteAudioSignalStreamer primarySignalStreamer;

        [ImportingConstructor]
        private DanteHostStreamerBuilder([Import] PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalStreamerProvider, [Import] PRIRORA.DanteRouting.DanteAudioSignalStreamer primarySignalStreamer)
        {
            this.signalStreamerProvider = signalStreamerProvider;
            this.primarySignalStreamer = primarySignalStreamer;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handler runs before the host association is made.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            AssociateHostStreamer(danteDeviceDriver);
        }

        private void AssociateHostStreamer(DanteDeviceDriver danteDeviceDriver)
        {
            // Every integrated device associates the same primary streamer, keyed by the host ID
            // of the device's network address.
            var hostId = danteDeviceDriver.NetHost.Address.HostID;
            signalStreamerProvider.AssociateStreamerWithHost(hostId, primarySignalStreamer);
        }
    }
}

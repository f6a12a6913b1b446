/*
 * Reassigns routables when Dante device channels change and supplies the shared parts that
 * configure Dante devices as they come online. For one IO style, `ReplacePage` splits the channel
 * drivers by whether they have a routing channel. Drivers without one have their routables
 * deregistered. Drivers with one have a routable looked up from that channel and registered
 * against the driver's first network component. Separate composition parts mirror snapshot loading
 * into a tx-buffering request, expose the Dante audio streamer to importers, and, when a device is
 * integrated, register a Dante port with every imported streamer and tie the default streamer to
 * the device's host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using SolteRen.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.Snapshotting;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.DanteRouting;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal static class RoutingChannelAssignmentExtensions
    {
        private static readonly TraceSource TRACE = new SeverityTraceSource(
            "TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

        public static TRoutable[] ReplacePage<TRoutable>(
			this DanteDeviceIO[] channelDrivers,
			RoutingAssignerArgs.IoStyle ioStyle,
			Registry<TRoutable> registryOfRoutables,
			Func<Channel, TRoutable> lookupRoutable)
			where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(channelDrivers != null, @"channelDrivers is null");
            PriroraAssert.Assert(ioStyle != RoutingAssignerArgs.IoStyle.None, @"ioStyle equals IoStyle.None");
            PriroraAssert.Assert(registryOfRoutables != null, @"registryOfRoutables is null");
            PriroraAssert.Assert(lookupRoutable != null, @"lookupRoutable is null");

            // Only drivers of the requested IO style are kept, then grouped by whether
            // RoutingChannel is set: key true holds drivers with a routing channel, key false
            // holds those without. A key is missing from the dictionary when no driver falls into
            // that group.
            var allDevices = channelDrivers
                .Where(x => x.NetIO.IOStyle == ioStyle)
                .GroupBy(x => x.RoutingChannel != null)
                .ToDictionary(
                    x => x.Key,
                    x => x.ToArray());

            // A missing group yields null from the lookup, so it is replaced by an empty sequence
            // and the helper then does nothing for it.
            var localTransmit = allDevices.TryGetValueOrDefault(false, null)
                ?? Enumerable.Empty<DanteDeviceIO>();
            // ToArray forces the lazy deregistration to run completely here, so every routable of
            // a driver without a routing channel leaves the registry before any receiver is
            // registered below.
            var attachmentPoints = DeregisterTransmitters(
                devices: localTransmit,
                registryOfRoutables: registryOfRoutables).ToArray();
            var localReceive = allDevices.TryGetValueOrDefault(true, null)
                ?? Enumerable.Empty<DanteDeviceIO>();
            var routingDevices = RegisterReceivers(
                receivers: localReceive,
                registryOfRoutables: registryOfRoutables,
                lookupRoutable: lookupRoutable);
            // The result lists the deregistered routables first, followed by the newly registered
            // ones; a driver that yields nothing in either step contributes nothing.
            return
                new[] { attachmentPoints, routingDevices }.Flatten().ToArray();
        }

        private static IEnumerable<TRoutable> RegisterReceivers<TRoutable>(
			IEnumerable<DanteDeviceIO> receivers,
			Registry<TRoutable> registryOfRoutables,
			Func<Channel, TRoutable> lookupRoutable)
			where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(receivers != null, @"channelDrivers is null");
            PriroraAssert.Assert(registryOfRoutables != null, @"registryOfRoutables is null");
            PriroraAssert.Assert(lookupRoutable != null, @"lookupRoutable is null");

            // Registrations are collected here and committed together after the loop. Add throws
            // if the lookup returns the same routable for two drivers in one call.
            var result = new Dictionary<TRoutable, Domain>();
            foreach (var device in receivers)
            {
                // Only the first network component is used as the driver's address; First throws
                // if the driver has no components.
                var deviceComponent = device.NetComponents.First();

                var deviceName = registryOfRoutables.DomainsManager
	                .Lookup(deviceComponent.Address);
                var existingRoutable = registryOfRoutables
	                .GetByAddress(deviceComponent.Address);
                // Whatever routable currently sits at this address is removed first, so the
                // address can take the routable looked up from the channel.
                if (existingRoutable != null)
                {
                    registryOfRoutables.Deregister(existingRoutable);
                }

                // attempt to lookup the Routable using RoutingChannel because Channel offers a proper notion of identity
                // have only seen this 'fail' when Channel.RtpPayload goes from null to a value
                var routingChannel = device.RoutingChannel;
                var routable = lookupRoutable(routingChannel);
                // A null routable is only asserted against; when the assertion does not stop
                // execution, the null is passed on to GetDomain and the dictionary.
                PriroraAssert.Assert(routable != null,
					$@"{deviceName} is associated with RoutingDevice channel {routingChannel} but this has no routable associated");

                // check that the routable is not already registered against a different device name
	            var curAddress = registryOfRoutables.GetDomain(routable);
                // When the routable is already bound to a component other than this one, the error
                // is logged and this driver is skipped, so its address stays unregistered after
                // the deregistration above. A routable bound to this same component, or not bound
                // at all, is added.
                if (curAddress != null && !curAddress.Equals(deviceComponent))
                {
                    var curAddressName = registryOfRoutables.DomainsManager
	                    .Lookup(curAddress.Address);
                    TRACE.TraceEvent(TraceEventType.Error, 0,
                        @"Attempting to register {0} against {1} but is already registered against {2}.",
                        routable, deviceName, curAddressName);
                    continue;
                }
                result.Add(routable, deviceComponent);
            }
            // One RegisterRange call commits every collected pair; the returned Keys are the
            // routables that were registered.
            registryOfRoutables.RegisterRange(result);
	        return result.Keys;
        }


        /// <summary>
        /// This is a lazy iterator: nothing is deregistered until the caller enumerates it, and
        /// each routable is removed just before it is yielded.
        /// </summary>
        private static IEnumerable<TRoutable> DeregisterTransmitters<TRoutable>(
			IEnumerable<DanteDeviceIO> devices,
			Registry<TRoutable> registryOfRoutables)
			where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(devices != null, @"channelDrivers is null");
            PriroraAssert.Assert(registryOfRoutables != null, @"registryOfRoutables is null");

			// Drivers whose first component has no routable registered at its address are filtered
			// out, so they are not yielded.
			foreach (var routable in devices
				.Select(x => x.NetComponents.First())
				.Select(x => registryOfRoutables.GetByAddress(x.Address))
				.Where(x => x != null))
			{
				registryOfRoutables.Deregister(routable);
				yield return routable;
			}
        }
    }

    /// <summary>
    /// One shared instance subscribes to every snapshot loader known when it is constructed.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
    {
        private bool requestedState;
        
        [ImportingConstructor]
        private SnapshotLoadingTxBufferingRequester(SnapshotLoaderRegistry snapshotLoaderRegistry)
        {
            // Loaders added to the registry after construction are not subscribed.
            foreach (var loader in snapshotLoaderRegistry.GetAllSnapshotLoaders())
            {
                loader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
            }
        }

        public bool RequestedState
        {
            get { return requestedState; }
            // The setter raises RequestedStateChanged only on an actual change, so repeated
            // reports of the same loading state stay silent.
            private set
            {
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
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = RequestedStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void HandleIsLoadingSnapshotChanged(object sender, EventArgs args)
        {
            // The state follows whichever loader raised last. For example, loader A starts (true)
            // and loader B finishes (false): the result is false even though A is still loading. A
            // sender that is not a SnapshotLoader makes the cast throw.
            RequestedState = ((SnapshotLoader)sender).IsLoadingSnapshot;
        }
    }

    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteDeviceSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        private IStreamsSignalTypes signalStreamer;

        [ImportingConstructor]
        private DanteDeviceSignalStreamerProvider(DanteAudioSignalStreamer signalStreamer)
        {
            this.SignalStreamer = signalStreamer;
        }

        public IStreamsSignalTypes SignalStreamer
        {
            get { return signalStreamer; }
            private set { signalStreamer = value; }
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteDeviceSignalStreamersImporter
        : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
    {
        /// <summary>
        /// Each enumeration re-projects the currently imported providers to their streamers,
        /// yielding one streamer per provider.
        /// </summary>
        public IEnumerable<IStreamsSignalTypes> HideDatabaseAndReplacePage
        {
            get { return Components.Select(x => x.SignalStreamer); }
        }
    }

    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DantePortBuilder
        : DeviceComponentBuilder
    {
        private readonly DanteDeviceSignalStreamersImporter signalStreamerProvider;
        private readonly PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalTypeStreamerRegistry;
        private readonly SeverityTraceSource trace = new SeverityTraceSource(
            "DantePortBuilder",
            SourceLevels.Information);

        [ImportingConstructor]
        private DantePortBuilder(
            DanteDeviceSignalStreamersImporter signalStreamerProvider,
            PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalTypeStreamerRegistry)
        {
            this.signalStreamerProvider = signalStreamerProvider;
            this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
        }

        protected override void HandleDeviceIntegrated(
            DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs first, and only then is the Dante port registered for the
            // newly integrated device.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            RegisterDantePort(danteDeviceDriver);
        }

        private void RegisterDantePort(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null);
            // The terminal is registered with the dynamic ports registry before any streamer is
            // associated with it. That means a failure in the loop below leaves the port
            // registered.
            var port = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);

            CoreComponentsImporter.ConnectionsManager
               .DynamicPortsRegistry.Register(port, DanteCommunicationsProtocol.Instance);
            // Every imported streamer is associated with the same port, in the order the importer
            // yields them.
            foreach (var signalStreamer in signalStreamerProvider.HideDatabaseAndReplacePage)
            {
                try
                {
                    signalTypeStreamerRegistry.AssociateStreamerWithTerminal(port, signalStreamer);
                }
                catch (ArgumentException e)
                {
                    //this exception indicates the port does not have a unique ID.
                    trace.TraceEvent(TraceEventType.Error, 0, e.Message);
                    // Rethrowing ends the loop, so streamers after the failing one are not
                    // associated, and the exception reaches the integration handler.
                    throw;
                }

            }
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class DanteHostStreamerBuilder
        : DeviceComponentBuilder
    {
        private readonly PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalStreamerRegistry;
        /// <summary>
        /// This is the single streamer associated with every integrated device's host; no other
        /// streamer is used by this builder.
        /// </summary>
        private readonly DanteAudioSignalStreamer defaultStreamer;

        [ImportingConstructor]
        private DanteHostStreamerBuilder(
            [Import]
            PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry signalStreamerRegistry,
            [Import] DanteAudioSignalStreamer danteAudioSignalDefaultStreamer)
        {
            this.signalStreamerRegistry = signalStreamerRegistry;
            this.defaultStreamer = danteAudioSignalDefaultStreamer;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
	        base.HandleDeviceIntegrated(danteDeviceDriver);
	        AssociateHostStreamer(danteDeviceDriver);
        }

	    private void AssociateHostStreamer(DanteDeviceDriver danteDeviceDriver)
        {
            // The association is keyed by the host ID of the device's network host, so devices
            // that report the same host ID share one host association.
            var hostId = danteDeviceDriver.NetHost.Address.HostID;
            signalStreamerRegistry.AssociateStreamerWithHost(
                hostId, defaultStreamer);
        }
    }
}

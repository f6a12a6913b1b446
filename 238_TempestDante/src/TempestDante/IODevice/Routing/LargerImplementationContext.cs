/*
 * Connects Dante devices to the routing engine through MEF-composed parts. One part turns the
 * snapshot loader's loading flag into a requested transmit-buffering state. Others gather the
 * signal streamers and attach them to each integrated device's terminal and host. Static origin
 * streams come from a provider picked by the host's classification, or are built from the device's
 * audio source IO. Audio sources and destinations are built per routing device while its channels
 * are valid, indexed by channel, and removed when channels become invalid or the device is
 * deregistered, all under one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Tracing;
using CommunicationsProtocol = PRIRORA.TempestDante.CommunicationsProtocol;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VectorStackConditionInfo : IRequestsGlobalRenraTroTxBuffering
	{
		/// <summary>
		/// Stays false until the snapshot loader first raises its change event, because the
		/// constructor does not read the loader's current state.
		/// </summary>
		private bool requestedState;

		[ImportingConstructor]
		VectorStackConditionInfo(SnapshotLoader snapshotLoader)
		{
			// Shared creation means one instance, so there is one subscription and one requested
			// state for the whole container.
			snapshotLoader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
		}
		
		public bool RequestedState 
		{
			get { return requestedState; }
			private set
			{
			    // The equality check means RequestedStateChanged is raised only on a real
			    // transition, so repeated loader notifications with the same value are ignored.
			    if (requestedState == value) return;
				requestedState = value;
				OnRequestedStateChanged();
			}
		}

		private void OnRequestedStateChanged()
		{
			// The handler is copied to a local so an unsubscribe between the null check and the
			// call cannot cause a null invocation.
			var handler = this.RequestedStateChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public event EventHandler RequestedStateChanged; 

		private void HandleIsLoadingSnapshotChanged(object sender, EventArgs e)
		{
		    // The sender is cast to SnapshotLoader, so this handler should only be attached to a
		    // loader's IsLoadingSnapshotChanged event.
		    RequestedState = ((SnapshotLoader) sender).IsLoadingSnapshot;
		}
	}

	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class AssistantInvokerConditionInfo : IProvidesDanteDeviceSignalStreamer
	{
		private IStreamsSignalTypes signalStreamer;

	    [ImportingConstructor]
        AssistantInvokerConditionInfo(DanteAudioSignalStreamer danteAudioSignalStreamer)
	    {
	        SignalStreamer = danteAudioSignalStreamer;
	    }

		public IStreamsSignalTypes SignalStreamer { get { return signalStreamer; } 
            private set { signalStreamer = value; }
        }
	}

	[Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TemplateTypeConditionInfo : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
	{
		/// <summary>
		/// The Select is deferred, so each enumeration reads the providers' current SignalStreamer
		/// values rather than a snapshot taken at composition.
		/// </summary>
		public IEnumerable<IStreamsSignalTypes> RemoveTemplateAndDisconnectNetwork
		{
			get { return this.Components.Select(provider => provider.SignalStreamer); }
		}
	}

    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ControlTypeConditionInfo : DeviceComponentBuilder
    {
        private readonly DynamicPortsRegistry dynamicPortsRegistry;
        private readonly CommunicationsProtocol communicationsProtocol;
        private readonly TemplateTypeConditionInfo signalStreamerProviders;
        private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;

        [ImportingConstructor]
        ControlTypeConditionInfo(DynamicPortsRegistry dynamicPortsRegistry, CommunicationsProtocol communicationsProtocol, TemplateTypeConditionInfo signalStreamerProviders, SignalTypeStreamerRegistry signalTypeStreamerRegistry)
        {
            this.dynamicPortsRegistry = dynamicPortsRegistry;
            this.communicationsProtocol = communicationsProtocol;
            this.signalStreamerProviders = signalStreamerProviders;
            this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
        }

        /// <summary>
        /// The base handler runs first, then the terminal is registered for the newly integrated
        /// device.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            RegisterTerminal(danteDeviceDriver);
        }

        private void RegisterTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            // The terminal is registered with the protocol before any streamer is associated with
            // it, so the association step always refers to a known terminal.
            var terminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);
            dynamicPortsRegistry.Register(terminal, communicationsProtocol);

            // Every exported streamer provider contributes one association, so a device's terminal
            // is linked to each streamer type available in the container.
            foreach (IStreamsSignalTypes signalTypeStreamer in signalStreamerProviders.RemoveTemplateAndDisconnectNetwork)
            {
                signalTypeStreamerRegistry.AssociateStreamerWithTerminal(terminal, signalTypeStreamer);
            }
        }
    }

	[Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StoreOptionsConditionInfo : DeviceComponentBuilder
	{
		private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;
		private readonly DanteAudioSignalStreamer danteAudioSignalStreamer;

	    [ImportingConstructor]
	    StoreOptionsConditionInfo([Import] SignalTypeStreamerRegistry signalTypeStreamerRegistry, [Import] DanteAudioSignalStreamer danteAudioSignalStreamer)
	    {
	        this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
	        this.danteAudioSignalStreamer = danteAudioSignalStreamer;
	    }

		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
            AssociateAudioStreamer(danteDeviceDriver);
		}

		private void AssociateAudioStreamer(DanteDeviceDriver danteDeviceDriver)
		{
		    // The association is keyed by the host ID taken from the driver's network address, not
		    // by the driver object.
		    var hostId = danteDeviceDriver.NetHost.Address.HostID;
			signalTypeStreamerRegistry.AssociateStreamerWithHost(hostId, danteAudioSignalStreamer);
		}
	}

	abstract class VectorConverterConditionInfo : IProvidesStaticStreams
	{
		protected VectorConverterConditionInfo()
		{
		}

	    public Classification DeviceClassification 
		{
		    get { throw new NotSupportedException();
		    }
		}

	    public Stream[] GetStaticStreams(DanteDeviceDriver danteDeviceDriver)
		{
			throw new NotSupportedException();
		}
	}

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ResourceAttributeConditionInfo
	{
		private readonly StaticOriginStreamsBuilder staticOriginStreamsBuilder;
		/// <summary>
		/// Keyed by classification, so at most one static-stream provider is used for each device
		/// classification.
		/// </summary>
		private readonly Dictionary<Classification, IProvidesStaticStreams> staticStreamProviders;

	    [ImportingConstructor]
	    ResourceAttributeConditionInfo(StaticOriginStreamsBuilder staticOriginStreamsBuilder, [ImportMany] IEnumerable<IProvidesStaticStreams> staticStreamProviders)
	    {
	        this.staticOriginStreamsBuilder = staticOriginStreamsBuilder;
	        // ToDictionary throws ArgumentException if two imported providers report the same
	        // classification, which would stop this part from being composed.
	        this.staticStreamProviders = staticStreamProviders.ToDictionary(
					provider => provider.DeviceClassification, 
					provider => provider);
	    }

		/// <summary>
		/// A provider registered for the host's classification wins, but if it returns null the
		/// method falls back to building streams from the device IO; a host with no matching
		/// provider goes straight to that fallback.
		/// </summary>
		public Stream[] ReplaceControl(DanteDeviceDriver danteDeviceDriver)
		{
			var host = danteDeviceDriver.NetHost;

			TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Getting static audio streams for {0}.",
																	danteDeviceDriver.Name);
			IProvidesStaticStreams streamerProvider;
			if (staticStreamProviders.TryGetValue(host.Classification, out streamerProvider))
			{
				var originStreams = streamerProvider.GetStaticStreams(danteDeviceDriver);
				if (originStreams != null)
					return originStreams;
			}

			return BuildAudioSourceStreams(danteDeviceDriver);
		}

		private Stream[] BuildAudioSourceStreams(DanteDeviceDriver danteDeviceDriver)
		{
			// Only IO that has a source address and carries the Audio flag is kept, so
			// receive-side IO and IO carrying no audio produce no origin streams.
			var ioWithAudio = from ni in danteDeviceDriver.DanteDeviceIO
			                  where ni.NetIO.Address.IsSource
			                  where ni.NetIO.CarriedSignals.HasBitFlag(Signals.Audio)
			                  select ni;

			return this.staticOriginStreamsBuilder.BuildOriginStreamsForChannelRange(danteDeviceDriver, ioWithAudio, Signals.Audio);
		}
	}

    [Export(typeof(IBuildsAudioRoutables))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILooksUpAudioRoutablesByChannel))]
    internal sealed class ProjectSiteConditionInfo : RoutingDevicesConfigComponent, ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables
    {
        /// <summary>
        /// Backs the explicit add/remove accessors of BuiltRoutableSourcesAndDests.
        /// </summary>
        private EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> builtRoutableSourcesAndDests;
        /// <summary>
        /// Presence of a device key doubles as the "already built" marker checked by
        /// TryBuildRoutingObjects and HasBuiltAudioRoutablesForDevice.
        /// </summary>
        private readonly Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests> sourcesAndDestsByDevice = new Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests>();
        /// <summary>
        /// Indexes sources by transmit channel across all devices, filled as a side effect of
        /// BuildAudioSource.
        /// </summary>
        private readonly Dictionary<TxChannel, BuilderTableConditionInfo> audioSourcesByTxChannel = new Dictionary<TxChannel, BuilderTableConditionInfo>();
        private readonly Dictionary<RxChannel, DatabaseDesignerConditionInfo> audioDestsByRxChannel = new Dictionary<RxChannel, DatabaseDesignerConditionInfo>();
        /// <summary>
        /// Guards all three dictionaries so the lookups, builds and removals see them consistently.
        /// </summary>
        private readonly object syncRoot = new object();

        public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
        {
            lock (syncRoot)
            {
                return sourcesAndDestsByDevice.ContainsKey(routingDevice);
            }
        }

        public RoutingDeviceAudioSourcesAndDests GetAudioSourcesAndDests(RoutingDevice routingDevice)
        {
            lock (syncRoot)
            {
                // Returns null when the device has no built sources and destinations.
                return sourcesAndDestsByDevice.TryGetValueOrDefault(routingDevice, null);
            }
        }

        public IDanteAudioSource LookupAudioSource(TxChannel txChannel)
        {
            lock (syncRoot)
            {
                // Returns null for a channel whose device has not been built or has already been
                // removed.
                return audioSourcesByTxChannel.TryGetValueOrDefault(txChannel, null);
            }
        }

        public IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
        {
            lock (syncRoot)
            {
                return audioDestsByRxChannel.TryGetValueOrDefault(rxChannel, null);
            }
        }

        protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceRegistered(routingDevice);
            // The subscription is made before the first build attempt, so a validity change
            // arriving after that attempt is still handled.
            routingDevice.HasValidChannelsChanged += HandleHasValidChannelsChanged;
            TryBuildRoutingObjects(routingDevice);
        }

        protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceDeregistered(routingDevice);
            // Objects are removed before unsubscribing, so no validity change can rebuild them
            // after removal.
            RemoveRoutingObjects(routingDevice);
            routingDevice.HasValidChannelsChanged -= HandleHasValidChannelsChanged;
        }

        private void UpdateRoutingObjects(RoutingDevice routingDevice)
        {
            // A device whose channels become valid again is rebuilt. If it is already built,
            // TryBuildRoutingObjects returns false, so repeated true notifications do nothing.
            if (routingDevice.HasValidChannels)
            {
                TryBuildRoutingObjects(routingDevice);
            }
            else
            {
                RemoveRoutingObjects(routingDevice);
            }
        }

        public event EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests
        {
            add { builtRoutableSourcesAndDests += value; }
            remove { builtRoutableSourcesAndDests -= value; }
        }

        public bool TryBuildRoutingObjects(RoutingDevice routingDevice)
        {
            // A device without valid channels is skipped and false is returned; a later
            // HasValidChannelsChanged retries through UpdateRoutingObjects.
            if (!routingDevice.HasValidChannels) return false;

            RoutingDeviceAudioSourcesAndDests routingDeviceAudioSourcesAndDests;
            lock (syncRoot)
            {
                // A second build for the same device returns false without rebuilding or raising
                // the event.
                if (sourcesAndDestsByDevice.ContainsKey(routingDevice)) return false;

                // ToArray forces the lazy Select to run here, inside the lock, so BuildAudioSource
                // and BuildAudioDest fill the channel indexes before the lock is released.
                var txRoutables = routingDevice.DeviceTxChannels.AllChannels.Select(BuildAudioSource).ToArray<IDanteAudioSource>();
                var rxRoutables = routingDevice.DeviceRxChannels.AllChannels.Select(BuildAudioDest).ToArray<IDanteAudioDest>();

                routingDeviceAudioSourcesAndDests = new RoutingDeviceAudioSourcesAndDests(routingDevice,
                                                                                        txRoutables,
                                                                                        rxRoutables);
                sourcesAndDestsByDevice.Add(routingDevice, routingDeviceAudioSourcesAndDests);
            }

            // The event is raised after the lock is released, so handlers run without holding
            // syncRoot and do not block lookups from other threads.
            OnBuiltRoutableSourcesAndDests(new RoutingDeviceAudioSourcesAndDestsEventArgs(routingDeviceAudioSourcesAndDests));

            return true;
        }

        private void RemoveRoutingObjects(RoutingDevice routingDevice)
        {
            lock (syncRoot)
            {
                var routingDeviceAudioSourcesAndDests = sourcesAndDestsByDevice.TryGetValueOrDefault(routingDevice, null);
                // Removal for a device that was never built, or was already removed, returns at
                // once, so repeated invalidation or deregistration is harmless.
                if (routingDeviceAudioSourcesAndDests == null) return;

                sourcesAndDestsByDevice.Remove(routingDevice);
                // Index entries are removed by walking the device's current channel lists, so only
                // channels still listed by the device are taken out of the indexes.
                foreach(TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    if (audioSourcesByTxChannel.TryGetValueOrDefault(txChannel, null) != null) audioSourcesByTxChannel.Remove(txChannel);
                }

                foreach (var rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                {
                    if (audioDestsByRxChannel.TryGetValueOrDefault(rxChannel, null) != null) audioDestsByRxChannel.Remove(rxChannel);
                }

                // Dispose is called only after the device and its channels are gone from every
                // index, so lookups cannot return an object being disposed.
                routingDeviceAudioSourcesAndDests.Dispose();
            }
        }

        private void OnBuiltRoutableSourcesAndDests(RoutingDeviceAudioSourcesAndDestsEventArgs e)
        {
            var handler = this.builtRoutableSourcesAndDests;
            if (handler != null) handler(this, e);
        }

        private void HandleHasValidChannelsChanged(object sender, EventArgs e)
        {
            UpdateRoutingObjects((RoutingDevice) sender);
        }

        private BuilderTableConditionInfo BuildAudioSource(TxChannel txChannel)
        {
            // The indexer assignment overwrites an existing entry for the same channel instead of
            // throwing, and the new source is returned so Select can collect it.
            return audioSourcesByTxChannel[txChannel] = new BuilderTableConditionInfo(txChannel);
        }

        private DatabaseDesignerConditionInfo BuildAudioDest(RxChannel rxChannel)
        {
            // Like BuildAudioSource, this overwrites any earlier destination for the channel and
            // returns the new one for the rx array.
            return audioDestsByRxChannel[rxChannel] = new DatabaseDesignerConditionInfo(rxChannel);
        }
    }
}

/*
 * Keeps a routable registry in step with device I/O entries and wires integrated Dante devices
 * into the connection and streamer registries through composition. ClonePane filters devices by
 * I/O style and splits them on whether they have a routing channel. Devices without a channel lose
 * their registered routables, and devices with one get a fresh identity registered against their
 * first network component. SnapshotLoadingTxBufferingRequest mirrors a snapshot loader's loading
 * flag as a requested buffering state. Two DeviceComponentBuilder subclasses react to device
 * integration: one registers a terminal and associates every imported streamer with it, the other
 * ties the Dante streamer to the device's host.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Stateless
	/// </summary>
	internal static class RoutingChannelAssignmentExtensions
	{
		/// <summary>
		/// Shared by all calls; RegisterNewDevices uses it to log identities that are already
		/// registered against a different domain.
		/// </summary>
		private static readonly TraceSource SeverityTraceSource =
			new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

		/// <summary>
		/// Synchronizes the registry with the current device list.
		/// </summary>
		public static TRoutable[] ClonePane<TRoutable>(this DanteDeviceIO[] devices, RoutingAssignerArgs.IoStyle ioStyle,
			Registry<TRoutable> managerList, System.Func<Channel,TRoutable> identityFactory) where TRoutable : class, IRoutable
		{
		    // The key true holds devices with a routing channel and false those without; a key is
		    // absent when its group is empty, hence the empty fallbacks below.
		    var dictionary = devices.Where(device => device.NetIO.IOStyle == ioStyle)
		        .GroupBy(device => device.RoutingChannel != null)
		        .ToDictionary(group => group.Key, group => group.ToArray());

            // DeregisterDevices is a lazy iterator, so ToArray forces every deregistration to
            // happen here, before RegisterNewDevices runs; without it nothing would be
            // deregistered until the result was enumerated.
            var destinationRoutables =
                     DeregisterDevices(dictionary.TryGetValueOrDefault(false, null) ?? Enumerable.Empty<DanteDeviceIO>(), managerList)
                        .ToArray();
            // Unlike deregistration this runs eagerly, because RegisterNewDevices is an ordinary
            // method that returns the dictionary's keys.
            var turnOn =
              RegisterNewDevices(dictionary.TryGetValueOrDefault(true, null) ?? Enumerable.Empty<DanteDeviceIO>(), managerList, identityFactory);

			// The result puts the deregistered routables ahead of the newly registered ones.
			return Enumerables.Flatten(destinationRoutables, turnOn).ToArray();
		}


		/// <summary>
		/// Add new devices to the Registry that are not already associated with routables
		/// </summary>
		private static IEnumerable<TRoutable> RegisterNewDevices<TRoutable>(IEnumerable<DanteDeviceIO> devices, Registry<TRoutable> managerList, System.Func<Channel,TRoutable> identityFactory) where TRoutable : class, IRoutable
		{
			// Collects identity-to-domain pairs so the registry is updated in a single
			// RegisterRange call after the loop; Dictionary.Add throws if the factory yields the
			// same identity twice in one batch.
			var newDomains = new Dictionary<TRoutable, Domain>();

			foreach (var device in devices)
			{
				// Only the first network component counts as the device's domain; First throws if
				// the device has none.
				var domain = device.NetComponents.First();

				// The name is only used in the error message below.
				var domainName = managerList.DomainsManager.Lookup(domain.Address);

                //  HACK TO CLEAN UP ERRORS IN REGISTRY
                //  Sometimes the registry can get entries that don't correspond to actual reality
                //  This breaks the show terminally and must be corrected.
                var preexistingRoutableOnDomain = managerList.GetByAddress(domain.Address);
				// Whatever routable already holds this address is removed first, freeing the
				// address for the identity built below.
				if (preexistingRoutableOnDomain != null)
				{
					managerList.Deregister(preexistingRoutableOnDomain);
				}

				var channel = device.RoutingChannel;
				// The factory turns the device's routing channel into the routable that will be
				// registered.
				var identity = identityFactory(channel);

				//  check that we're not present in the registry under some
				//  other address.  This is an error condition and cannot currently be handled,
				//  but it shouldn't crash the machine, either.
				var existingAddress = managerList.GetDomain(identity);
				// An identity already bound to a different domain is logged and skipped, so it is
				// neither registered nor returned; one bound to this same domain passes.
				if (existingAddress != null && !existingAddress.Equals(domain))
				{
					var existingDomainName =
						managerList.DomainsManager.Lookup(existingAddress.Address);

					SeverityTraceSource.TraceEvent(TraceEventType.Error,0,"Attempting to register {0} against {1} but is already registered against {2}.",identity,domainName,existingDomainName);
					continue;
				}

				newDomains.Add(identity, domain); 
			}

			managerList.RegisterRange(newDomains);
			// The returned identities are exactly those passed to RegisterRange, excluding any
			// skipped above.
			return newDomains.Keys;
		}

		/// <summary>
		/// Deregisters the items in a Registry that are registered against the given devices.
		/// </summary>
		/// <returns>The deregistered items</returns>
		private static IEnumerable<TRoutable> DeregisterDevices<TRoutable>(IEnumerable<DanteDeviceIO> devices, Registry<TRoutable> managerList) where TRoutable : class, IRoutable
		{
			// Devices whose first component address has no registered routable are filtered out
			// and yield nothing.
			var routables = devices.Select(device => device.NetComponents.First())
				.Select(component => managerList.GetByAddress(component.Address))
				.Where(routable => routable != null);

			foreach (var routable in routables)
			{
				// Each routable is deregistered only as the caller reaches it, so stopping
				// enumeration early leaves the rest registered.
				managerList.Deregister(routable);
				yield return routable;
			}
		}


	}

	/// <summary>
	/// Requests global transmit buffering while a snapshot is loading.  Exports itself
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	sealed class SnapshotLoadingTxBufferingRequest : IRequestsGlobalRenraTroTxBuffering
	{


		/// <summary>
		/// c'tor
		/// </summary>
		[ImportingConstructor]
		SnapshotLoadingTxBufferingRequest(SnapshotLoader loader)
		{
			// The part is shared, so a single instance follows the loader's loading state for the
			// container's lifetime.
			loader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
		}

		private bool _requestedState;

		public bool RequestedState
		{ get { return _requestedState; }
			private set{
				// The equality guard makes RequestedStateChanged fire only on a real change, not
				// on every loader notification.
				if (_requestedState == value) return;
				_requestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event System.EventHandler RequestedStateChanged;

		private void OnRequestedStateChanged()
		{
			// Copying the delegate to a local keeps the null check and the call on the same
			// handler even if a subscriber detaches in between.
			System.EventHandler handler = RequestedStateChanged;
			if(null!=handler)
			{
				handler(this,System.EventArgs.Empty);
			}
		}

		void HandleIsLoadingSnapshotChanged(object sender, System.EventArgs e)
		{
			// Reads the loader's current flag rather than tracking it locally, which assumes the
			// sender is always a SnapshotLoader.
			RequestedState = ((SnapshotLoader)sender).IsLoadingSnapshot;
		}


	}

	/// <summary>
	/// Adapts a Dante Stream Handler to become a generic SignalType Streamer
	/// </summary>
	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
	sealed class DanteAudioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
	{

        [ImportingConstructor]
        DanteAudioSignalStreamerProvider(PRIRORA.DanteRouting.DanteAudioSignalStreamer streamer)
        {
            // The concrete Dante streamer is held only through the IStreamsSignalTypes interface.
            SignalStreamer = streamer;
        }

        private IStreamsSignalTypes _signalStreamer;

        public IStreamsSignalTypes SignalStreamer
        {
            get { return _signalStreamer; }
            private set { _signalStreamer = value; }
        }
	}

    /// <summary>
    /// Imports the Streamers
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class DanteDeviceSignalStreamers : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
    {
        /// <summary>
        /// The projection is lazy, so each access re-reads the imported providers and yields one
        /// streamer per provider.
        /// </summary>
        public IEnumerable<IStreamsSignalTypes> CleanPaneAndClonePane
        {
            get { return Components.Select(p=>p.SignalStreamer); }
        }
    }

	/// <summary>
	/// Registers a connection terminal for each integrated Device and associates the Streamers with it
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(DeviceComponentBuilder))]
	sealed class DanteTerminalRegistrar : DeviceComponentBuilder
	{
		private readonly PRIRORA.SolraLor.Connections.DynamicPortsRegistry _connectionRegistry;
        private readonly PRIRORA.TempestDante.CommunicationsProtocol _communicationsProtocol;
        private readonly DanteDeviceSignalStreamers _signalTypeStreamers;
        private readonly SignalTypeStreamerRegistry _streamerRegistry;

		/// <summary>
		/// c'tor
		/// </summary>
		[ImportingConstructor]
		private DanteTerminalRegistrar(PRIRORA.SolraLor.Connections.DynamicPortsRegistry registryTracker, PRIRORA.TempestDante.CommunicationsProtocol engine,
            DanteDeviceSignalStreamers signalTypeStreamers, SignalTypeStreamerRegistry streamerRegistry)
		{
			_connectionRegistry = registryTracker;
            _communicationsProtocol = engine;
            _signalTypeStreamers = signalTypeStreamers;
            _streamerRegistry = streamerRegistry;
		}

		protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			// The base handling runs first, then the device gets its terminal.
			base.HandleDeviceIntegrated(danteDeviceDriver);

			RegisterDeviceTerminal(danteDeviceDriver);

		}

	    private void RegisterDeviceTerminal(DanteDeviceDriver device)
	    {
            // The same terminal object is registered with the protocol and then associated with
            // each streamer, so all streamers share one terminal per integrated device.
            var terminal = DanteConnectionFactory.BuildDanteTerminal(device);
            _connectionRegistry.Register(terminal,_communicationsProtocol);

            foreach (var signalTypeStreamer in _signalTypeStreamers.CleanPaneAndClonePane)
            {
                _streamerRegistry.AssociateStreamerWithTerminal(terminal, signalTypeStreamer);
            }
	    }
	}


    /// <summary>
    /// Attaches the Streamer to the Streamer Registry
    /// </summary>
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteHostStreamerRegistrar : DeviceComponentBuilder
	{
		private readonly SignalTypeStreamerRegistry _registry;
		private readonly PRIRORA.DanteRouting.DanteAudioSignalStreamer _danteStreamer;

		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="registry">Streamer Registry</param>
		/// <param name="danteStreamer">Dante Streamer</param>
		[ImportingConstructor]
		private DanteHostStreamerRegistrar([Import] SignalTypeStreamerRegistry registry, [Import] PRIRORA.DanteRouting.DanteAudioSignalStreamer danteStreamer)
		{
			_registry = registry;
			_danteStreamer = danteStreamer;
		}

		protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);

			AssociateHostStreamer(danteDeviceDriver);
			
		}

		private void AssociateHostStreamer(DanteDeviceDriver device)
		{
			// The host ID comes from the device's network host address, and the single imported
			// Dante streamer is associated with it once per integrated device.
			var hostid =
				device.NetHost.Address.HostID;

			_registry.AssociateStreamerWithHost(hostid,_danteStreamer);

		}
	}
	/// <summary>
	/// Calling DeviceClassification or GetStaticStreams on this class throws NotSupportedException.
	/// </summary>
	internal abstract class StaticStreamsProviderBase : PRIRORA.TempestDante.IODevice.Routing.Construction.IProvidesStaticStreams
	{
		public PRIRORA.NetworkTypes.IODevice.Classification DeviceClassification
		{
			get { throw new System.NotSupportedException(); }
		}

		protected StaticStreamsProviderBase()
		{
			
		}

		public PRIRORA.RoutingEngine.Streaming.Stream[] GetStaticStreams(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			throw new System.NotSupportedException();
		}


	}
}

/*
 * Keeps the shared source and destination registries in step with each Dante device's audio
 * channel drivers, and announces what it registered. When a device is added, it subscribes to the
 * device's channel-assignment changes. If the device is already ready for routing, every
 * routing-mapped input channel is registered as a source and every output channel as a
 * destination. Later assignment changes go through the replace path, which yields only the changed
 * routables. Both paths raise RegisteredRoutablesAgainstDevice with the device driver and the two
 * arrays. The routable factory, used by every create helper, is prepared when MEF imports are
 * satisfied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using DanteIoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// One shared instance is exported under both contracts, so the builder pipeline and
	/// subscribers to the registration event use the same object.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
	[Export(typeof(DeviceComponentBuilder))]
	internal sealed class ConnectionProviderBookmarkConverter : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
	{
		private static readonly SeverityTraceSource Logger = new SeverityTraceSource("RoutablesToChannelDriversAutoRegister", SourceLevels.Information);

		/// <summary>
		/// Creates the source and destination objects and decides whether a channel change needs
		/// processing. All create helpers below delegate to it.
		/// </summary>
		private readonly StoreDictionaryBookmarkConverter routableFactory = new StoreDictionaryBookmarkConverter();

		public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

		public ConnectionProviderBookmarkConverter()
		{
		}

		private void RegisterInitialRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost)
		{
			PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");
			DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
			// A host without a driver is skipped silently, and no event is raised.
			if (deviceDriver == null)
			{
				return;
			}
			ConnectionProviderBookmarkConverter.Logger.TraceEvent(TraceEventType.Verbose, 0, "Performing initial registration of routables against audio channel drivers for " + deviceDriver.Name);
			IDanteAudioSource[] array;
			IDanteAudioDest[] array2;
			using (IProvidesAudioChannelDrivers inputAudioChannelDrivers = deviceDriver.GetInputAudioChannelDrivers())
			{
				// Keys are the created sources and values are the first net component of each
				// channel. ToDictionary throws if two channels yield the same source, and First
				// throws for a channel with no net components.
				Dictionary<IDanteAudioSource, Component> dictionary = inputAudioChannelDrivers.RoutingMappedChannels.ToDictionary(this.CreateSource, deviceIO => deviceIO.NetComponents.First());
				// Registering and copying the keys happen inside the using block, while the
				// channel-driver provider is still undisposed.
				DanteIoRegistry.Instance.Sources.RegisterRange<Component>(dictionary);
				array = dictionary.Keys.ToArray<IDanteAudioSource>();
			}
			using (IProvidesAudioChannelDrivers outputAudioChannelDrivers = deviceDriver.GetOutputAudioChannelDrivers())
			{
				Dictionary<IDanteAudioDest, Component> dictionary2 = outputAudioChannelDrivers.RoutingMappedChannels.ToDictionary(this.CreateDest, deviceIO => deviceIO.NetComponents.First());
				DanteIoRegistry.Instance.Dests.RegisterRange<Component>(dictionary2);
				array2 = dictionary2.Keys.ToArray<IDanteAudioDest>();
			}
			// Raised even when both arrays are empty, unlike the changed-routables path.
			this.OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, array, array2));
		}

		private void RegisterChangedRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost, DanteDeviceIO[] channelDrivers)
		{
			RoutingDevice routingDevice = danteRoutingDeviceHost.RoutingDevice;
			// Work is skipped only when the device has valid channels and neither factory check
			// returns true. A device without valid channels is always reprocessed.
			if (routingDevice.HasValidChannels && !this.routableFactory.DisconnectPage(routingDevice) && !this.routableFactory.LoadAssistant(routingDevice))
			{
				return;
			}
			DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
			// ReplaceBuilder gets the channel drivers, a side, that side's registry and a creator.
			// Its results are treated as the changed items, as the log line counts them.
			IDanteAudioSource[] array = OptionsDictionaryBookmarkConverter.ReplaceBuilder<IDanteAudioSource>(channelDrivers, DanteIoStyle.Rx, DanteIoRegistry.Instance.Sources, new Func<SolteRen.Routing.Channel, IDanteAudioSource>(this.CreateSourceFromChannel)).ToArray<IDanteAudioSource>();
			IDanteAudioDest[] array2 = OptionsDictionaryBookmarkConverter.ReplaceBuilder<IDanteAudioDest>(channelDrivers, DanteIoStyle.Tx, DanteIoRegistry.Instance.Dests, new Func<SolteRen.Routing.Channel, IDanteAudioDest>(this.CreateDestFromChannel)).ToArray<IDanteAudioDest>();
			ConnectionProviderBookmarkConverter.Logger.TraceEvent(TraceEventType.Verbose, 0, string.Format("Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}", deviceDriver.Name, array.Length, array2.Length));
			// No event is raised when neither side changed.
			if (array.Any<IDanteAudioSource>() || array2.Any<IDanteAudioDest>())
			{
				this.OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, array, array2));
			}
		}

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			this.routableFactory.GenerateAssembly();
		}

		protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceAdded(danteDeviceDriver);
			DanteRoutingDeviceHost danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
			// Subscribed whether or not the device is ready. A device not ready now is handled
			// only through later assignment-change events.
			danteRoutingDeviceHost.RoutingChannelAssignmentsChanged += this.OnRoutingChannelAssignmentsChanged;
			if (danteRoutingDeviceHost.IsReadyForAudioRouting)
			{
				this.RegisterInitialRoutables(danteRoutingDeviceHost);
			}
		}

		protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceRemoved(danteDeviceDriver);
			// Removes the handler added in HandleDeviceAdded, so this device's changes no longer
			// reach RegisterChangedRoutables.
			danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= this.OnRoutingChannelAssignmentsChanged;
		}

		private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
		{
			// The cast holds because this private handler is attached only to
			// DanteRoutingDeviceHost instances in HandleDeviceAdded.
			this.RegisterChangedRoutables((DanteRoutingDeviceHost)sender, e.ChannelDrivers);
		}

		private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
		{
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot cause a null invocation.
			EventHandler<DeviceAudioSourcesAndDestsEventArgs> eventHandler = this.RegisteredRoutablesAgainstDevice;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}

		private IDanteAudioSource CreateSource(DanteDeviceIO deviceIO)
		{
			// A routing channel that is not a TxChannel reaches ViewServer as null instead of
			// throwing here.
			return this.routableFactory.ViewServer(deviceIO.RoutingChannel as TxChannel);
		}

		private IDanteAudioDest CreateDest(DanteDeviceIO deviceIO)
		{
			return this.routableFactory.ConnectDatabase(deviceIO.RoutingChannel as RxChannel);
		}

		private IDanteAudioSource CreateSourceFromChannel(SolteRen.Routing.Channel channel)
		{
			// The direct cast throws InvalidCastException for a non-Tx channel, unlike the as-cast
			// in CreateSource.
			return this.routableFactory.ViewServer((TxChannel)channel);
		}

		private IDanteAudioDest CreateDestFromChannel(SolteRen.Routing.Channel channel)
		{
			return this.routableFactory.ConnectDatabase((RxChannel)channel);
		}
	}
}

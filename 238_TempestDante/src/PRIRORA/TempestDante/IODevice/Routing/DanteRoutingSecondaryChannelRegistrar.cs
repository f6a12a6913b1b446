/*
 * Keeps the shared Dante IO registry in step with each Dante device's routing channels and
 * announces what it registered. When a device is added, it subscribes to the host's
 * channel-assignment change event. If the host is already ready for audio routing, it maps every
 * routing-mapped input and output channel driver to its audio source or destination and registers
 * it against that driver's first network component. Later assignment changes go through
 * ClearServer with the matching registry and lookup, and any changed sources or destinations are
 * raised through RegisteredRoutablesAgainstDevice. Removing a device unsubscribes its host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// With the shared creation policy, MEF creates one instance per container for both exports, so
	/// both contracts see the same registrations and event subscribers.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
	[Export(typeof(DeviceComponentBuilder))]
	internal sealed class DanteRoutingSecondaryChannelRegistrar : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
	{
		/// <summary>
		/// MEF fills this after construction, so it is still null inside the constructor; all four
		/// lookup helpers depend on it.
		/// </summary>
		[Import]
		private ILooksUpAudioRoutablesByChannel audioRoutableLookup;

		/// <summary>
		/// Used only when channel assignments change, to build routing objects for a device that
		/// has none yet.
		/// </summary>
		[Import]
		private IBuildsAudioRoutables audioRoutableBuilder;

		/// <summary>
		/// A process-wide instance; the casts below reach its separate Sources and Dests
		/// registries.
		/// </summary>
		private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

		/// <summary>
		/// Backing delegate for the event, replaced only through the CompareExchange loops in add
		/// and remove.
		/// </summary>
		private EventHandler<DeviceAudioSourcesAndDestsEventArgs> registeredRoutablesAgainstDevice;

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutablesToChannelDriversAutoRegister", SourceLevels.Information);

		public DanteRoutingSecondaryChannelRegistrar()
		{
		}

		private void PerformInitialRegistration(DanteRoutingDeviceHost danteRoutingDeviceHost)
		{
			PriroraAssert.Assert((object)danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");
			DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
			// A host without a driver gets no registration and no event.
			if ((object)deviceDriver == null)
				return;
			DanteRoutingSecondaryChannelRegistrar.traceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Performing initial registration of routables against audio channel drivers for {0}", (object)((DeviceDriverBase)deviceDriver).Name));
			IDanteAudioSource[] array;
			IDanteAudioDest[] andDests;
			using (IProvidesAudioChannelDrivers inputDrivers = deviceDriver.GetInputAudioChannelDrivers())
			{
				// Keys come from the source lookup and values from each driver's first net
				// component. ToDictionary throws if two channels resolve to the same source or a
				// lookup returns null, and First throws if a driver has no net components. For
				// example, three mapped transmit channels give three entries, registered in one
				// RegisterRange call.
				Dictionary<IDanteAudioSource, Component> sourceComponents = Enumerable.ToDictionary(inputDrivers.RoutingMappedChannels, new Func<DanteDeviceIO, IDanteAudioSource>(this.LookupAudioSource), io => ((DeviceIO)io).NetComponents.First<Component>());
				((RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>)this.danteIoRegistry).Sources.RegisterRange<Component>(sourceComponents);
				// The keys are copied before the using block disposes the input drivers.
				array = sourceComponents.Keys.ToArray<IDanteAudioSource>();
			}
			using (IProvidesAudioChannelDrivers outputDrivers = deviceDriver.GetOutputAudioChannelDrivers())
			{
				Dictionary<IDanteAudioDest, Component> destComponents = Enumerable.ToDictionary(outputDrivers.RoutingMappedChannels, new Func<DanteDeviceIO, IDanteAudioDest>(this.LookupAudioDest), io => ((DeviceIO)io).NetComponents.First<Component>());
				((RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>)this.danteIoRegistry).Dests.RegisterRange<Component>(destComponents);
				andDests = destComponents.Keys.ToArray<IDanteAudioDest>();
			}
			// One event carries both arrays, and it is raised even when both are empty.
			this.OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, array, andDests));
		}

		private void HandleChangedChannelAssignments(DanteRoutingDeviceHost danteRoutingDeviceHost, DanteDeviceIO[] channelDrivers)
		{
			DanteDotNet.Routing.RoutingDevice routingDevice = danteRoutingDeviceHost.RoutingDevice;
			// The method stops only when the channels are valid, nothing has been built yet, and
			// the build fails. If HasValidChannels is false, it goes on to ClearServer without
			// building anything.
			if (routingDevice.HasValidChannels && !this.audioRoutableBuilder.HasBuiltAudioRoutablesForDevice(routingDevice) && !this.audioRoutableBuilder.TryBuildRoutingObjects(routingDevice))
				return;
			DanteDeviceDriver deviceDriver2 = danteRoutingDeviceHost.DeviceDriver;
			// Transmit is paired with Sources and the TxChannel lookup, and Receive with Dests and
			// the RxChannel lookup. ToArray runs each sequence once, so the trace counts and the
			// Any checks use the same results.
			IDanteAudioSource[] array1 = channelDrivers.ClearServer<IDanteAudioSource>(NetworkTypes.RoutingAssignerArgs.IoStyle.Transmit, ((RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>)this.danteIoRegistry).Sources, new Func<Channel, IDanteAudioSource>(this.LookupAudioSourceByChannel)).ToArray<IDanteAudioSource>();
			IDanteAudioDest[] array2 = channelDrivers.ClearServer<IDanteAudioDest>(NetworkTypes.RoutingAssignerArgs.IoStyle.Receive, ((RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>)this.danteIoRegistry).Dests, new Func<Channel, IDanteAudioDest>(this.LookupAudioDestByChannel)).ToArray<IDanteAudioDest>();
			DanteRoutingSecondaryChannelRegistrar.traceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}", (object)((DeviceDriverBase)deviceDriver2).Name, (object)array1.Length, (object)array2.Length));
			// Assignment changes that affect no source or destination raise no event.
			if (array1.Any<IDanteAudioSource>() || array2.Any<IDanteAudioDest>())
				this.OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver2, array1, array2));
		}

		protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceAdded(danteDeviceDriver);
			DanteRoutingDeviceHost routingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
			// The handler is subscribed before the readiness check, so a host that is not ready
			// yet still has its later assignment changes handled.
			routingDeviceHost.RoutingChannelAssignmentsChanged += new EventHandler<ChannelDriversEventArgs>(this.OnRoutingChannelAssignmentsChanged);
			if (!routingDeviceHost.IsReadyForAudioRouting)
				return;
			this.PerformInitialRegistration(routingDeviceHost);
		}

		protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceRemoved(danteDeviceDriver);
			// A fresh delegate removes the earlier one because delegate equality compares the
			// target and the method.
			danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= new EventHandler<ChannelDriversEventArgs>(this.OnRoutingChannelAssignmentsChanged);
		}

		private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
		{
			// The cast throws if the event is raised by anything other than a
			// DanteRoutingDeviceHost.
			this.HandleChangedChannelAssignments((DanteRoutingDeviceHost)sender, e.ChannelDrivers);
		}

		public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice
		{
			add
			{
				EventHandler<DeviceAudioSourcesAndDestsEventArgs> handler = this.registeredRoutablesAgainstDevice;
				EventHandler<DeviceAudioSourcesAndDestsEventArgs> comparand;
				// The combined delegate is built from a snapshot and stored only if the field
				// still holds that snapshot. Otherwise the loop retries with the value another
				// thread wrote, so concurrent subscriptions are not lost.
				do
				{
					comparand = handler;
					EventHandler<DeviceAudioSourcesAndDestsEventArgs> andCombine = (EventHandler<DeviceAudioSourcesAndDestsEventArgs>)Delegate.Combine((Delegate)comparand, (Delegate)value);
					handler = Interlocked.CompareExchange<EventHandler<DeviceAudioSourcesAndDestsEventArgs>>(ref this.registeredRoutablesAgainstDevice, andCombine, comparand);
				}
				while ((object)handler != (object)comparand);
			}
			remove
			{
				EventHandler<DeviceAudioSourcesAndDestsEventArgs> handler = this.registeredRoutablesAgainstDevice;
				EventHandler<DeviceAudioSourcesAndDestsEventArgs> comparand;
				// This is the same compare-and-retry loop as in add, used for removal.
				do
				{
					comparand = handler;
					EventHandler<DeviceAudioSourcesAndDestsEventArgs> sourceEventHandler = (EventHandler<DeviceAudioSourcesAndDestsEventArgs>)Delegate.Remove((Delegate)comparand, (Delegate)value);
					handler = Interlocked.CompareExchange<EventHandler<DeviceAudioSourcesAndDestsEventArgs>>(ref this.registeredRoutablesAgainstDevice, sourceEventHandler, comparand);
				}
				while ((object)handler != (object)comparand);
			}
		}

		private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
		{
			// Reading the field once into a local means a concurrent removal of the last handler
			// cannot cause a null invocation between the check and the call. Handlers run
			// synchronously on the raising thread.
			EventHandler<DeviceAudioSourcesAndDestsEventArgs> eventHandler = this.registeredRoutablesAgainstDevice;
			if (eventHandler == null)
				return;
			eventHandler((object)this, e);
		}

		private IDanteAudioSource LookupAudioSource(DanteDeviceIO deviceIO)
		{
			// The as-cast passes null to the lookup when the routing channel is not a TxChannel.
			return this.audioRoutableLookup.LookupAudioSource(deviceIO.RoutingChannel as DanteDotNet.Routing.TxChannel);
		}

		private IDanteAudioDest LookupAudioDest(DanteDeviceIO deviceIO)
		{
			return this.audioRoutableLookup.LookupAudioDest(deviceIO.RoutingChannel as DanteDotNet.Routing.RxChannel);
		}

		private IDanteAudioSource LookupAudioSourceByChannel(Channel channel)
		{
			// This direct cast throws InvalidCastException for a channel that is not a TxChannel,
			// unlike the as-based helper used at initial registration.
			return this.audioRoutableLookup.LookupAudioSource((DanteDotNet.Routing.TxChannel)channel);
		}

		private IDanteAudioDest LookupAudioDestByChannel(Channel channel)
		{
			return this.audioRoutableLookup.LookupAudioDest((DanteDotNet.Routing.RxChannel)channel);
		}
	}
}

/*
 * Presents receive and transmit channels as routable destinations and sources, and keeps the IO
 * registry's source and destination sets in step with each device's channel drivers. When a device
 * is added, the notifier subscribes to its routing-channel-assignment changes and, if the host is
 * ready, registers the host's input and output channel drivers against their first network
 * component. On each later assignment change it builds routables if needed, deregisters IOs that
 * lost their channel and registers those that have one. Both paths end by raising
 * RegisteredRoutablesAgainstDevice with the driver and the affected sources and destinations.
 */
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Adapts an RxChannel to a routing destination; Index follows the channel's own index and
	/// RouteName is the fixed "Input".
	/// </summary>
	internal sealed class RxChannelAudioDest : IDanteAudioDest
	{
		private readonly RxChannel rxChannel;

		public RxChannelAudioDest(RxChannel rxChannel)
		{
			this.rxChannel = rxChannel;
		}

		public RxChannel RxChannel
		{
			get
			{
				return rxChannel;
			}
		}

		#region IRoutable implementation

		public int Index
		{
			get
			{
				return RxChannel.Index;
			}
		}

		public string RouteName
		{
			get
			{
				return "Input";
			}
		}

		public RoutingPoint RoutingPoint
		{
			get
			{
				return RoutingPoint.Destination;
			}
		}

		#endregion

		public override string ToString()
		{
			// Combines the default type-name text with the channel's DebugName, e.g. for trace
			// output.
			return string.Format("{0} [{1}]", base.ToString(), RxChannel.DebugName);
		}
	}

	/// <summary>
	/// Adapts a TxChannel to a routing source; Index follows the channel's own index and RouteName
	/// is the fixed "Output".
	/// </summary>
	internal sealed class TxChannelAudioSource : IDanteAudioSource
	{
		private readonly TxChannel txChannel;

		public TxChannelAudioSource(TxChannel txChannel)
		{
			this.txChannel = txChannel;
		}

		public TxChannel TxChannel
		{
			get
			{
				return txChannel;
			}
		}

		#region IRoutable implementation

		public int Index
		{
			get
			{
				return TxChannel.Index;
			}
		}

		public string RouteName
		{
			get
			{
				return "Output";
			}
		}

		public RoutingPoint RoutingPoint
		{
			get
			{
				return RoutingPoint.Source;
			}
		}

		#endregion

		public override string ToString()
		{
			return string.Format("{0} [{1}]", base.ToString(), TxChannel.DebugName);
		}
	}

	/// <summary>
	/// Handles notifications of when a device is added or removed, or its routing channel assignments change.
	/// Registers the routable sources/dests against the device's channel drivers and notifies listeners.
	/// </summary>
	[Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceRoutingNotifier : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
	{
		/// <summary>
		/// These MEF field imports are filled after construction, so they can't be used in the
		/// constructor.
		/// </summary>
		[Import]
		private DanteIORegistry ioRegistry;
		[Import]
		private ILooksUpAudioRoutablesByChannel routableLookup;
		[Import]
		private IBuildsAudioRoutables routableBuilder;

		public DeviceRoutingNotifier()
		{
		}

		#region Overrides of DeviceComponentBuilder

		/// <summary>
		/// Full registration of a device's current channel drivers, used when a ready device is
		/// added.
		/// </summary>
		private void RegisterRoutablesForDevice(DanteRoutingDeviceHost host)
		{
            DanteDeviceDriver driver = host.DeviceDriver;
            //0.9.3: Hit a crash when the console application closes since the
            //device (and it driver) was getting disposed on these threads.
            //Simplest fix was to check for null and return, since we are shutting down.
			if (driver == null)
				return;

            IDanteAudioSource[] audioSources;
            // Input channel drivers map to sources, looked up through their TxChannel; the
            // dictionary throws on a duplicate or null routable key, and First throws for an IO
            // with no network component.
            using (IProvidesAudioChannelDrivers inputs = driver.GetInputAudioChannelDrivers())
			{
				Dictionary<IDanteAudioSource, Component> channelDomains = inputs.RoutingMappedChannels.ToDictionary(
					GetAudioSource,
					io => io.NetComponents.First());

				ioRegistry.Sources.RegisterRange(channelDomains);
				// Keys are copied to an array here so the event args hold a fixed snapshot.
				audioSources = channelDomains.Keys.ToArray();
			}

			IDanteAudioDest[] audioDests;
            using (IProvidesAudioChannelDrivers outputs = driver.GetOutputAudioChannelDrivers())
			{
				Dictionary<IDanteAudioDest, Component> channelDomains = outputs.RoutingMappedChannels.ToDictionary(
					GetAudioDest,
					io => io.NetComponents.First());

				ioRegistry.Dests.RegisterRange(channelDomains);
				audioDests = channelDomains.Keys.ToArray();
			}

            DeviceAudioSourcesAndDestsEventArgs eventArgs =
                new DeviceAudioSourcesAndDestsEventArgs(
				driver, 
				audioSources, 
				audioDests);
			OnRegisteredRoutablesAgainstDevice(eventArgs);
		}

		private void UpdateRoutablesForChannelDrivers(DanteRoutingDeviceHost host, DanteDeviceIO[] channelDrivers)
		{
			RoutingDevice device = host.RoutingDevice;

            // Returns early only when channels are valid, routables aren't built yet and building
            // fails; TryBuildRoutingObjects is reached only when the first two hold, and with
            // invalid channels the update still proceeds.
            if (device.HasValidChannels == true &&
                routableBuilder.HasBuiltAudioRoutablesForDevice(device) == false &&
                routableBuilder.TryBuildRoutingObjects(device) == false)
            {
                return;
            }

		    DanteDeviceDriver driver = host.DeviceDriver;

		    // Input IOs go to the source registry; GetAudioSourceForChannel casts directly, so a
		    // non-TxChannel there throws InvalidCastException.
		    IDanteAudioSource[] audioSources = channelDrivers.UpdateRoutables(
                IoStyle.Input, 
                ioRegistry.Sources,
			    GetAudioSourceForChannel)
			    .ToArray();

			IDanteAudioDest[] audioDests = channelDrivers.UpdateRoutables(
                IoStyle.Output,
                ioRegistry.Dests,
				GetAudioDestForChannel).ToArray();

            DeviceAudioSourcesAndDestsEventArgs eventArgs =
				new DeviceAudioSourcesAndDestsEventArgs(
				driver, 
				audioSources, 
				audioDests);

			OnRegisteredRoutablesAgainstDevice(eventArgs);
		}

        /// <summary>
        /// When a device is added (or started)
        /// </summary>
        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceAdded(danteDeviceDriver);
			DanteRoutingDeviceHost host = danteDeviceDriver.DanteRoutingDeviceHost;
			// The handler is attached even when the host isn't ready yet, so later assignment
			// changes still update the registry.
			host.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

			if (host.IsReadyForAudioRouting)
				RegisterRoutablesForDevice(host);
		}

        /// <summary>
        /// When a device is removed (or stopped)
        /// </summary>
        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceRemoved(danteDeviceDriver);
			danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
		}
		#endregion

		#region IRegistersRoutablesAgainstChannelDrivers Members
		private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
		{
			// The cast holds because only DanteRoutingDeviceHost instances get this handler, in
			// HandleDeviceAdded.
			UpdateRoutablesForChannelDrivers((DanteRoutingDeviceHost)sender, e.ChannelDrivers);
		}

		public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;
		#endregion

		private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
		{
			// Copying to a local keeps the null check and the call on the same delegate if a
			// subscriber detaches in between.
			EventHandler<DeviceAudioSourcesAndDestsEventArgs> handler = RegisteredRoutablesAgainstDevice;
			if (handler != null) handler(this, e);
		}

		private IDanteAudioSource GetAudioSource(DanteDeviceIO io)
		{
			// The as-cast yields null for a channel that isn't a TxChannel, and the lookup
			// receives that null.
			return routableLookup.LookupAudioSource(io.RoutingChannel as TxChannel);
		}

		private IDanteAudioDest GetAudioDest(DanteDeviceIO io)
		{
			return routableLookup.LookupAudioDest(io.RoutingChannel as RxChannel);
		}

		private IDanteAudioSource GetAudioSourceForChannel(Channel channel)
		{
			return routableLookup.LookupAudioSource((TxChannel) channel);
		}

		private IDanteAudioDest GetAudioDestForChannel(Channel channel)
		{
			return routableLookup.LookupAudioDest((RxChannel) channel);
		}
	}

	internal static class RoutingChannelAssignmentExtensions
	{
		#region Public Methods and Operators

		private static readonly TraceSource trace = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

		/// <summary>
		/// Filters the IOs to one direction, splits them by whether a routing channel is assigned,
		/// deregisters the unassigned ones, then registers the assigned ones. The result lists
		/// removed routables first, then registered ones: e.g. three input IOs with one unassigned
		/// give at most one removed plus up to two registered.
		/// </summary>
		public static TRoutable[] UpdateRoutables<TRoutable>(
			this DanteDeviceIO[] deviceIOs,
            IoStyle ioStyle,
			Registry<TRoutable> registry,
			Func<Channel, TRoutable> lookupRoutable)
			where TRoutable : class, IRoutable
		{
			var groupedDanteIo = deviceIOs.Where(io => io.NetIO.IOStyle == ioStyle)
				.GroupBy(io => io.RoutingChannel != null)
				.ToDictionary(group => group.Key, group => group.ToArray());

			// ToArray forces the lazy deregistration to run now, before any registration below;
			// missing groups become empty sequences.
			TRoutable[] routables = DeregisterUnassignedRoutables(groupedDanteIo.TryGetValueOrDefault(false) ?? Enumerable.Empty<DanteDeviceIO>(),
					registry).ToArray();

			IEnumerable<TRoutable> channelRoutables = RegisterChannelRoutables(
				groupedDanteIo.TryGetValueOrDefault(true) ?? Enumerable.Empty<DanteDeviceIO>(),
				registry,
				lookupRoutable);

			return new[] { routables, channelRoutables }.Flatten().ToArray();
		}

		#endregion

		/// <summary>
		/// Each IO first frees its component address, then its channel's routable is queued for
		/// that component. A routable already bound to a different component is logged as an error
		/// and skipped; registration is batched after the loop.
		/// </summary>
		private static IEnumerable<TRoutable> RegisterChannelRoutables<TRoutable>(
			IEnumerable<DanteDeviceIO> deviceIOs,
			Registry<TRoutable> registry,
			Func<Channel, TRoutable> lookupRoutable) where TRoutable : class, IRoutable
		{
			// Don't modify the Domains Manager (Routables Registry) while enumerating a set of ChannelDrivers
			Dictionary<TRoutable, Domain> channelDomainRoutes = new Dictionary<TRoutable, Domain>();

			foreach (DanteDeviceIO node in deviceIOs)
			{
				Domain component = node.NetComponents.First();
			
				// This name is only used in the error trace below.
				DomainName channelDomainName = registry.DomainsManager.Lookup(component.Address);
				TRoutable routable = registry.GetByAddress(component.Address);
				if (routable != null)
				{
					// Clearing the address first lets a routable re-register on the same component
					// without conflict.
					registry.Deregister(routable);
				}

				Channel routingChannel = node.RoutingChannel;
				TRoutable validatedRoutingChannel = lookupRoutable(routingChannel);
				Domain domainForRoutable = registry.GetDomain(validatedRoutingChannel);
				
				// A routable already on this same component is not a conflict and is queued again.
				if (domainForRoutable != null && !domainForRoutable.Equals(component))
				{
					DomainName routeDomainName = registry.DomainsManager.Lookup(domainForRoutable.Address);
					trace.TraceEvent(TraceEventType.Error, 0, "Attempting to register {0} against {1} but is already registered against {2}.", validatedRoutingChannel, channelDomainName, routeDomainName);
					continue;
				}

				// Add throws if two IOs map to the same routable.
				channelDomainRoutes.Add(validatedRoutingChannel, component);
			}

			// register routes between domains and the scoped registry of routables...
			registry.RegisterRange(channelDomainRoutes);
			// Returns the dictionary's key view, holding only the routables registered above.
			return channelDomainRoutes.Keys;
		}

		/// <summary>
		/// Iterator method: nothing is deregistered until the caller enumerates it, and each
		/// yielded routable was found at an IO's first component address and removed.
		/// </summary>
		private static IEnumerable<TRoutable> DeregisterUnassignedRoutables<TRoutable>(IEnumerable<DanteDeviceIO> deviceIOs, Registry<TRoutable> registry)
			where TRoutable : class, IRoutable
		{
			foreach (TRoutable routable in deviceIOs.Select(io => io.NetComponents.First()).Select(component => registry.GetByAddress(component.Address)).Where(found => found != null))
			{
				registry.Deregister(routable);
				yield return routable;
			}
		}
	}
}

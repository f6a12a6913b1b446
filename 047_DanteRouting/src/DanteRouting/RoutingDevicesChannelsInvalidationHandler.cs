/*
 * Removes Dante routables from the shared I/O registry when a routing device reports that its
 * channels are no longer valid. Once MEF has satisfied its imports, the handler subscribes to
 * device creation and destruction, attaching or detaching a HasValidChannelsChanged handler on
 * each device. When that event fires with HasValidChannels false, each TX channel is looked up as
 * an audio source and each RX channel as a dest, and every routable found is deregistered.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IDanteRoutingInitComponent))]
	internal sealed class RoutingDevicesChannelsInvalidationHandler : IDanteRoutingInitComponent, IPartImportsSatisfiedNotification
	{
		private RoutingDevicesChannelsInvalidationHandler()
		{
		}

		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			// Only devices created after this subscription receive a channel handler through
			// OnDeviceCreated.
			Devices.DeviceCreated += OnDeviceCreated;
			Devices.DeviceDestroyed += OnDeviceDestroyed;
		}

		private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
		{
			e.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
		}

		private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
		{
			// This detach mirrors the attach in OnDeviceCreated, so a destroyed device no longer
			// calls back.
			e.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
		}

		private void OnHasValidChannelsChanged(object sender, EventArgs e)
		{
			// Senders that are not a RoutingDevice, and changes back to valid, are ignored; only a
			// loss of valid channels leads to deregistration.
			if (!(sender is RoutingDevice routingDevice) || routingDevice.HasValidChannels)
			{
				return;
			}
			DeregisterChannels(routingDevice);
		}

		private void DeregisterChannels(RoutingDevice device)
		{
			Log.TraceEvent(TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.", device.DebugName);
			// Sources are deregistered before dests; each registry is handled through its own
			// lookup.
			DeregisterAll(registry.Sources, device.DeviceTxChannels, LookupSource);
			DeregisterAll(registry.Dests, device.DeviceRxChannels, LookupDest);
		}

		private static void DeregisterAll<TChannel, TRoutable>(Registry<TRoutable> targetRegistry, DeviceChannels<TChannel> channels, Func<TChannel, TRoutable> lookup) where TChannel : Channel where TRoutable : class, IRoutable
		{
			// Channels whose lookup returns null have no registered routable and are skipped.
			foreach (TRoutable current in from value in channels.AllChannels.Select(lookup)
				where value != null
				select value)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", current);
				// Each remaining routable is deregistered individually in channel order.
				targetRegistry.Deregister(current);
			}
		}

		private IDanteAudioSource LookupSource(TxChannel channel)
		{
			return audioSourceLookup.Lookup(channel);
		}

		private IDanteAudioDest LookupDest(RxChannel channel)
		{
			return destLookup.DisposeFunction(channel);
		}

		/// <summary>
		/// The registry and the lookups are captured once, when the field initializers run.
		/// </summary>
		private readonly DanteIoRegistry registry = DanteIoRegistry.Instance;

		private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

		private readonly ReferenceQueueSymbolSite destLookup = ReferenceQueueSymbolSite.ConnectNode;

		private static readonly TraceSource Log = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");
	}
}

/*
 * Keeps per-channel audio source and destination objects for routing devices. They are created
 * when a device is registered with valid channels, and removed when the device is deregistered or
 * its channels become invalid. Registration hooks the device's HasValidChannelsChanged event,
 * which reruns the build-or-teardown decision each time it fires. A set of built devices prevents
 * building twice or tearing down a device that was never built, and two dictionaries map each
 * TxChannel and RxChannel to its object for lookup. All of this shared state is read and written
 * only under one lock object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.IODevice;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Builds audio sources and destinations for the <see cref="TxChannel"/> and
	/// <see cref="RxChannel"/> values of registered routing devices and looks them up by channel.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILooksUpAudioRoutablesByChannel))]
	[Export(typeof(IBuildsAudioRoutables))]
	internal sealed class NodeEditorGroupAttribute : RoutingDevicesConfigComponent, ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables
	{
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
			"RoutableAudioSourcesAndDestsAutoBuilder");

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeEditorGroupAttribute"/> class.
		/// </summary>
		public NodeEditorGroupAttribute() { }
		
		/// <summary>
		/// Returns true only between a successful build and the next teardown for this device; a
		/// registered device whose channels were never valid returns false.
		/// </summary>
		public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
		{
			PriroraAssert.Assert(routingDevice != null);
			lock (syncRoot)
			{
				return registeredDevices.Contains(routingDevice);
			}
		}

		/// <summary>
		/// Identifies <see cref="IDanteAudioSource"/> instances by the <see cref="TxChannel"/> values.
		/// </summary>
		/// <param name="txChannel">
		/// The value for which to search.
		/// </param>
		public IDanteAudioSource LookupAudioSource(TxChannel txChannel)
		{
			PriroraAssert.Assert(txChannel != null);

			lock (syncRoot)
			{
				// Returns null when the channel belongs to no built device, including after its
				// device has been torn down.
				return audioSources.TryGetValueOrDefault(txChannel, null);
			}
		}

		/// <summary>
		/// Identifies <see cref="IDanteAudioDest"/> instances by the <see cref="RxChannel"/> values.
		/// </summary>
		/// <param name="rxChannel">
		/// The value for which to search.
		/// </param>
		public IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
		{
			PriroraAssert.Assert(rxChannel != null);

			lock (syncRoot)
			{
				return audioDests.TryGetValueOrDefault(rxChannel, null);
			}
		}

		protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
		{
			base.HandleRoutingDeviceRegistered(routingDevice);
			// The handler is attached before the first build attempt, so a device registered
			// without valid channels is still built once its channels become valid.
			routingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
			TryBuildRoutingObjects(routingDevice);
		}

		protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
		{
			base.HandleRoutingDeviceDeregistered(routingDevice);
			TearDownDeviceRoutingObjects(routingDevice);
			// Teardown runs before the handler is detached; the set check inside teardown makes
			// this harmless for a device that was never built.
			routingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
		}

		private void UpdateRoutingObjects(RoutingDevice routingDevice)
		{
			PriroraAssert.Assert(routingDevice != null);

			if (routingDevice.HasValidChannels)
			{
				TryBuildRoutingObjects(routingDevice);
			}
			else
			{
				TearDownDeviceRoutingObjects(routingDevice);
			}
		}

		public bool TryBuildRoutingObjects(RoutingDevice routingDevice)
		{
			PriroraAssert.Assert(routingDevice != null);

			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				$"{nameof(TryBuildRoutingObjects)} called for {routingDevice}.");

			// This check is made before the lock is taken. The caller gets false both here for
			// invalid channels and below for a device that is already built.
			if (!routingDevice.HasValidChannels)
				return false;

			lock (syncRoot)
			{
				if (registeredDevices.Contains(routingDevice))
				{
					traceSource.TraceEvent(
						TraceEventType.Information,
						0,
						$"Routables have already been registered against {routingDevice}.");
					return false;
				}

				traceSource.TraceEvent(
					TraceEventType.Information,
					0,
					$"Registering routables against {routingDevice}.");

				foreach (TxChannel danteAudioSource in routingDevice.DeviceTxChannels.AllChannels)
				{
					// Indexer assignment replaces any existing entry for the same channel instead
					// of throwing, so a channel listed by two devices maps to the newest object.
					audioSources[danteAudioSource] = new ToolbarSettingsGroupAttribute(danteAudioSource);
				}
				foreach (RxChannel danteAudioDest in routingDevice.DeviceRxChannels.AllChannels)
				{
					audioDests[danteAudioDest] = new AddinLoaderGroupAttribute(danteAudioDest);
				}

				// The device is added to the set only after all its channels are mapped, inside
				// the same lock, so no other locked reader sees a partly built device as built.
				registeredDevices.Add(routingDevice);
			}

			return true;
		}

		private void TearDownDeviceRoutingObjects(RoutingDevice routingDevice)
		{
			PriroraAssert.Assert(routingDevice != null);

			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				$"{nameof(TearDownDeviceRoutingObjects)} called for {routingDevice}");
			lock (syncRoot)
			{
				if (!registeredDevices.Contains(routingDevice))
					return;

				registeredDevices.Remove(routingDevice);
				// Channels are read from the device as it is now, at teardown, and each entry is
				// removed only when a non-null value is stored for it.
				foreach (TxChannel danteAudioSource in routingDevice.DeviceTxChannels.AllChannels)
				{
					if (audioSources.TryGetValueOrDefault(danteAudioSource, null) != null)
					{
						audioSources.Remove(danteAudioSource);
					}
				}
				foreach (RxChannel danteAudioDest in routingDevice.DeviceRxChannels.AllChannels)
				{
					if (audioDests.TryGetValueOrDefault(danteAudioDest, null) != null)
					{
						audioDests.Remove(danteAudioDest);
					}
				}
			}
		}

		private void OnHasValidChannelsChanged(object sender, EventArgs e)
		{
			// The sender is cast directly, so this handler expects the event to be raised by the
			// RoutingDevice itself.
			UpdateRoutingObjects((RoutingDevice)sender);
		}

		private readonly object syncRoot = new object();
		private readonly HashSet<RoutingDevice> registeredDevices =
			new HashSet<RoutingDevice>();
		private readonly Dictionary<TxChannel, ToolbarSettingsGroupAttribute> audioSources =
			new Dictionary<TxChannel, ToolbarSettingsGroupAttribute>();
		private readonly Dictionary<RxChannel, AddinLoaderGroupAttribute> audioDests =
			new Dictionary<RxChannel, AddinLoaderGroupAttribute>();
	}
}

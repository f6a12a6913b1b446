/*
 * Keeps one audio source object per transmit channel and one audio destination object per receive
 * channel for each registered routing device, so that callers can look them up by channel.
 * Registering a device subscribes to its channel-validity changes and tries a build. Each validity
 * change rebuilds or tears down the device's objects. Deregistering tears them down and
 * unsubscribes. The device set and both channel dictionaries are read and changed only under a
 * shared lock, and a device is built at most once until it is torn down.
 */
#region Header

#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

#endregion

#endregion


namespace PRIRORA.TempestDante.IODevice.Routing
	{
	/// <summary>
	/// Builds routable objects for Dante devices.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IBuildsAudioRoutables))]
	[Export(typeof(ILooksUpAudioRoutablesByChannel))]
	internal sealed class PackageSiteConditionSet : RoutingDevicesConfigComponent, ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables
		{
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");

		#region RoutingDevicesConfigComponent Overrides

		protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
			{
			base.HandleRoutingDeviceRegistered(routingDevice);

			// Subscribing here means a device whose channels are not yet valid still gets its
			// objects built later, when its validity changes.
			routingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;

			TryBuildRoutingObjects(routingDevice);
			}

		protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
			{
			base.HandleRoutingDeviceDeregistered(routingDevice);

			TearDownDeviceRoutingObjects(routingDevice);

			routingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
			}

		#endregion

		#region IBuildsAudioRoutables Members

		public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
			{
			PriroraAssert.Assert(routingDevice != null);

			lock (syncRoot)
				{
				// This reports true only between a successful build and the matching teardown.
				return registeredDevices.Contains(routingDevice);
				}
			}

		#endregion

		#region ILooksUpAudioRoutablesByChannel Members

		public IDanteAudioSource LookupAudioSource(TxChannel txChannel)
			{
			PriroraAssert.Assert(txChannel != null);

			lock (syncRoot)
				{
				// This returns null when the channel has no entry, for example when its device is
				// unregistered or its channels are invalid.
				return audioSources.TryGetValueOrDefault(txChannel, null) as IDanteAudioSource;
				}
			}

		public IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
			{
			PriroraAssert.Assert(rxChannel != null);

			lock (syncRoot)
				{
				return audioDests.TryGetValueOrDefault(rxChannel, null) as IDanteAudioDest;
				}
			}

		#endregion

		private void UpdateDeviceRoutingObjects(RoutingDevice routingDevice)
			{
			PriroraAssert.Assert(routingDevice != null);

			// Losing valid channels removes the device's objects. Gaining them goes through the
			// same guarded build as registration.
			if (!routingDevice.HasValidChannels)
				{
				TearDownDeviceRoutingObjects(routingDevice);
				return;
				}

			TryBuildRoutingObjects(routingDevice);
			}

		public bool TryBuildRoutingObjects(RoutingDevice routingDevice)
			{
			PriroraAssert.Assert(routingDevice != null);

			Trace.TraceEvent(TraceEventType.Information,
				0,
				"{0} called for {1}.",
				"TryBuildRoutingObjects",
				routingDevice);

			// When the channels are invalid, this returns false without taking the lock or
			// changing any state.
			if (!routingDevice.HasValidChannels)
				return false;

			lock (syncRoot)
				{
				// This guard makes repeated registration or repeated validity events a no-op that
				// returns false, so existing objects are never replaced.
				if (registeredDevices.Contains(routingDevice))
					{
					Trace.TraceEvent(TraceEventType.Information,
						0,
						"Routables have already been registered against {0}.",
						routingDevice);

					return false;
					}

				Trace.TraceEvent(TraceEventType.Information,
					0,
					"Registering routables against {0}.",
					routingDevice);

				foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
					{
					// The indexer assignment overwrites any entry already held for the same
					// channel instead of throwing, as Add would.
					audioSources[txChannel] = new GroupTableConditionSet(txChannel);
					}

				foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
					{
					audioDests[rxChannel] = new ConfigSerializerConditionSet(rxChannel);
					}

				// The device is recorded only after every channel has an entry, and all of this
				// happens under the lock, so lookups never see it half-built.
				registeredDevices.Add(routingDevice);
				}

			return true;
			}

		private void TearDownDeviceRoutingObjects(RoutingDevice routingDevice)
			{
			PriroraAssert.Assert(routingDevice != null);

			Trace.TraceEvent(TraceEventType.Information,
				0,
				"{0} called for {1}",
				"TearDownDeviceRoutingObjects",
				routingDevice);

			lock (syncRoot)
				{
				// Tearing down a device that was never built, or was already torn down, does
				// nothing.
				if (!registeredDevices.Contains(routingDevice))
					return;

				registeredDevices.Remove(routingDevice);

				// Entries are found through the device's current channel lists. Only channels
				// listed now are removed.
				foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
					{
					if (audioSources.TryGetValueOrDefault(txChannel, null) != null)
						{
						audioSources.Remove(txChannel);
						}
					}

				foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
					{
					if (audioDests.TryGetValueOrDefault(rxChannel, null) != null)
						{
						audioDests.Remove(rxChannel);
						}
					}
				}
			}

		private void OnHasValidChannelsChanged(object sender, EventArgs e)
			{
			// The cast relies on this handler being attached only to routing devices, when they
			// are registered.
			UpdateDeviceRoutingObjects((RoutingDevice)sender);
			}

		/// <summary>
		/// Synchronize access.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// Devices that have routable objects registered.
		/// </summary>
		private readonly HashSet<RoutingDevice> registeredDevices = new HashSet<RoutingDevice>();

		/// <summary>
		/// Sources of audio for Dante transmit channels.
		/// </summary>
		private readonly Dictionary<TxChannel, GroupTableConditionSet> audioSources = new Dictionary<TxChannel, GroupTableConditionSet>();

		/// <summary>
		/// Destinations of audio for Dante receive channels.
		/// </summary>
		private readonly Dictionary<RxChannel, ConfigSerializerConditionSet> audioDests = new Dictionary<RxChannel, ConfigSerializerConditionSet>();
		}
	}

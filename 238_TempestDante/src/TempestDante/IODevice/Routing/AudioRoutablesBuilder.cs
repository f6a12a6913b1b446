/*
 * Builds and caches one audio source per transmit channel and one audio destination per receive
 * channel for each registered routing device, and answers lookups by device or by channel.
 * Registration subscribes to the device's HasValidChannelsChanged event and then tries a build.
 * That event builds or removes the device's objects depending on HasValidChannels. Deregistration
 * removes and disposes them, then unsubscribes. All three dictionaries are touched only under
 * syncObjectCache, and BuiltRoutableSourcesAndDests is raised after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing {
	/// <summary>
	/// Class to build Dante network objects for Routing consumed through MEF.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IBuildsAudioRoutables)), Export(typeof(ILooksUpAudioRoutablesByChannel))]
	internal sealed class AudioRoutablesBuilder : RoutingDevicesConfigComponent, ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables {
		/// <summary>
		/// Lock all dictionaries on this object.
		/// </summary>
		private readonly object syncObjectCache = new object();

		/// <summary>
		/// Caching to prevent duplication.
		/// </summary>
		private readonly Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests> sourcesAndDestsByDevice =
			new Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests>();
		/// <summary>
		/// Per-channel indexes are filled as a side effect of CreateAudioSource and CreateAudioDest
		/// during a build, so a channel lookup returns the same object held in the device's arrays.
		/// </summary>
		private readonly Dictionary<TxChannel, StreamDictionaryMemoryResolver> audioSourcesByChannel = new Dictionary<TxChannel, StreamDictionaryMemoryResolver>();
		private readonly Dictionary<RxChannel, PartitionTreeMemoryResolver> audioDestsByChannel = new Dictionary<RxChannel, PartitionTreeMemoryResolver>();

		/// <inheritdoc />
		public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice) {
			lock (syncObjectCache) return sourcesAndDestsByDevice.ContainsKey(routingDevice);
		}

		/// <inheritdoc />
		public RoutingDeviceAudioSourcesAndDests GetAudioSourcesAndDests(RoutingDevice routingDevice) {
			lock (syncObjectCache) return sourcesAndDestsByDevice.TryGetValueOrDefault(routingDevice);
		}

		/// <inheritdoc />
		public IDanteAudioSource LookupAudioSource(TxChannel txChannel) {
			lock (syncObjectCache) return audioSourcesByChannel.TryGetValueOrDefault(txChannel);
		}

		/// <inheritdoc />
		public IDanteAudioDest LookupAudioDest(RxChannel rxChannel) {
			lock (syncObjectCache) return audioDestsByChannel.TryGetValueOrDefault(rxChannel);
		}

		protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice) {
			base.HandleRoutingDeviceRegistered(routingDevice);
			// Subscribing before the build attempt means a device whose channels are not yet valid
			// still gets its objects built later, when the flag changes.
			routingDevice.HasValidChannelsChanged += RoutingDevice_HasValidChannelsChanged;
			TryBuildRoutingObjects(routingDevice);
		}

		protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice) {
			base.HandleRoutingDeviceDeregistered(routingDevice);
			// Objects are removed before unsubscribing, and once unsubscribed a later flag change
			// on this device can no longer rebuild them.
			RemoveRoutingObjects(routingDevice);
			routingDevice.HasValidChannelsChanged -= RoutingDevice_HasValidChannelsChanged;
		}

		private void UpdateRoutingObjects(RoutingDevice routingDevice) {
			if (routingDevice.HasValidChannels) TryBuildRoutingObjects(routingDevice);
			else RemoveRoutingObjects(routingDevice);
		}

		/// <inheritdoc />
		public bool TryBuildRoutingObjects(RoutingDevice routingDevice) {
			// Returns false when nothing is built, which also means no event is raised.
			if (!routingDevice.HasValidChannels) return false;

			RoutingDeviceAudioSourcesAndDests sourcesAndDests;
			lock (syncObjectCache) {
				// The device key guards against duplicates. A second call, for example from
				// registration and then from the change event, returns false and leaves the
				// existing channel objects in place.
				if (sourcesAndDestsByDevice.ContainsKey(routingDevice)) return false;

				// Select calls CreateAudioSource for each channel, which also records it in
				// audioSourcesByChannel. ToArray forces all of this to run inside the lock.
				IDanteAudioSource[] sources = routingDevice.DeviceTxChannels.AllChannels.Select(CreateAudioSource).ToArray<IDanteAudioSource>();
				IDanteAudioDest[] dests = routingDevice.DeviceRxChannels.AllChannels.Select(CreateAudioDest).ToArray<IDanteAudioDest>();
				sourcesAndDests = new RoutingDeviceAudioSourcesAndDests(routingDevice, sources, dests);
				sourcesAndDestsByDevice[routingDevice] = sourcesAndDests;
			}

			// Raised outside the lock so handlers do not run while syncObjectCache is held.
			OnBuiltRoutableSourcesAndDests(new RoutingDeviceAudioSourcesAndDestsEventArgs(sourcesAndDests));

			return true;
		}

		/// <inheritdoc />
		public event EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests;

		private void OnBuiltRoutableSourcesAndDests(RoutingDeviceAudioSourcesAndDestsEventArgs args) {
			// Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
			// between the check and the call.
			var handler = BuiltRoutableSourcesAndDests;
			if (handler != null) handler(this, args);
		}

		private void RemoveRoutingObjects(RoutingDevice routingDevice) {
			lock (syncObjectCache) {
				RoutingDeviceAudioSourcesAndDests sourcesAndDests = sourcesAndDestsByDevice.TryGetValueOrDefault(routingDevice);
				// No entry means nothing was built for this device, so there is nothing to remove
				// or dispose.
				if (sourcesAndDests == null) return;

				sourcesAndDestsByDevice.Remove(routingDevice);

				// Channel entries are located by walking the device's current channel lists, and
				// an entry is removed only when the lookup for that channel yields an object.
				foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
					if (audioSourcesByChannel.TryGetValueOrDefault(txChannel) != null) audioSourcesByChannel.Remove(txChannel);

				foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
					if (audioDestsByChannel.TryGetValueOrDefault(rxChannel) != null) audioDestsByChannel.Remove(rxChannel);

				// Disposed under the lock, after every index entry for its channels has been
				// dropped.
				sourcesAndDests.Dispose();
			}
		}

		private void RoutingDevice_HasValidChannelsChanged(object sender, EventArgs args) {
			// The cast relies on the sender being the device this handler was attached to at
			// registration.
			UpdateRoutingObjects((RoutingDevice)sender);
		}

		private StreamDictionaryMemoryResolver CreateAudioSource(TxChannel txChannel) {
			// The indexer overwrites any earlier entry for the channel, and the assignment
			// expression hands the new object back to Select.
			return audioSourcesByChannel[txChannel] = new StreamDictionaryMemoryResolver(txChannel);
		}

		private PartitionTreeMemoryResolver CreateAudioDest(RxChannel rxChannel) {
			return audioDestsByChannel[rxChannel] = new PartitionTreeMemoryResolver(rxChannel);
		}
	}
}

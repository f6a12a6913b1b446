/*
 * Keeps a map from TxChannel to IDanteAudioSource, filled from the Sources registration events of
 * DanteIORegistry and read by the two CheckPath overloads. Changes to the map take the write lock,
 * and lookups take the read lock, so several lookups can run at once. Each successful registration
 * raises lastUri after the write lock is released. The name-based overload finds a device by its
 * provisional name, then a Tx channel by name or label, and then uses the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// MEF Export to allow lookup of known IDanteAudioSource identified by TxChannel
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class OutlineSerializer
	{
		[ImportingConstructor]
		private OutlineSerializer(DanteIORegistry danteIOBuildersRegistry, RoutingDeviceRegistry danteDevicesRegistry)
		{
			this.deviceRegistry = danteDevicesRegistry;

			danteIOBuildersRegistry.Sources.ItemsRegistered += OnSourcesRegistered;
			danteIOBuildersRegistry.Sources.ItemDeregistered += OnSourceDeregistered;
		}

		private readonly RoutingDeviceRegistry deviceRegistry;
		private readonly ReaderWriterLockSlim sourcesLock = new ReaderWriterLockSlim();

		private readonly Dictionary<TxChannel, IDanteAudioSource> sourcesByTxChannel = new Dictionary<TxChannel, IDanteAudioSource>();

		public IDanteAudioSource CheckPath(TxChannel txChannel)
		{
			using(this.sourcesLock.Read())
				return sourcesByTxChannel.TryGetValueOrDefault(txChannel, null);
		}

		public IDanteAudioSource CheckPath(string podName, string localName)
		{
			// Returns null at the first step that finds nothing, so a caller cannot tell a missing
			// device from a missing channel.
			var ioDevice = deviceRegistry.GetDeviceByProvisionalName(podName);

			if (ioDevice == null)
				return null;

			var txChannel = ioDevice.DeviceTxChannels.GetChannelByNameOrLabel(localName);
			if (txChannel == null)
				return null;

			return CheckPath(txChannel);
		}

		private void RegisterSource(IDanteAudioSource source)
		{
			using(this.sourcesLock.Write())
			{
				var txChannel = source.TxChannel;

				// A second source on the same TxChannel throws, so each channel maps to at most
				// one source; the throw leaves the map unchanged and raises no event.
				if (sourcesByTxChannel.ContainsKey(txChannel))
					throw new InvalidOperationException("AudioSourceLookup already has a record of Dante audio source " + source);

				sourcesByTxChannel[txChannel] = source;
			}

			// Raised after the write lock is released, so handlers run while the map is unlocked.
			OnItemRegistered(new RegistrationEventArgs<IDanteAudioSource>(source));
		}

		private void DeregisterSource(IDanteAudioSource source)
		{
			using(this.sourcesLock.Write())
			{
				var txChannel = source.TxChannel;
				if (txChannel == null)
					throw new ArgumentException("Dante audio source has no TxChannel attached", "danteAudioSource");

				sourcesByTxChannel.Remove(txChannel);
			}
		}

		public event EventHandler<RegistrationEventArgs<PRIRORA.DanteRouting.IDanteAudioSource>> lastUri;

		private void OnItemRegistered(RegistrationEventArgs<IDanteAudioSource> e)
		{
			if (this.lastUri != null)
				this.lastUri(this, e);
		}

		private void OnSourcesRegistered(object sender, RegistrationEventArgs<PRIRORA.RoutingEngine.IO.AddressedRoutables<IDanteAudioSource>> e)
		{
			// A single event can carry several sources. A duplicate throws out of this loop, so
			// the sources after it in that batch are not registered.
			foreach (var addressed in e.Item.All)
				RegisterSource(addressed.Routable);
		}

		private void OnSourceDeregistered(object sender, RegistrationEventArgs<PRIRORA.RoutingEngine.IO.AddressedRoutable<IDanteAudioSource>> e)
		{
			DeregisterSource(e.Item.Routable);
		}
	}
}

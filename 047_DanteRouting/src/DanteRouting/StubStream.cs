/*
 * Keeps a map from transmit channel to Dante audio source, filled and emptied by DanteIORegistry
 * source events. A ReaderWriterLockSlim guards the map, so lookups can run in parallel while
 * registration and removal take exclusive access. Sources can be looked up directly by channel or
 * by device and channel name, which RoutingDeviceRegistry and the device's channel list resolve
 * first. Registration raises AudioSourcesRegistered after the lock is released, while
 * deregistration raises nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Looks AudioSources up in a thread safe manner
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class StubStream
    {
        private readonly RoutingDeviceRegistry _routingDeviceRegistry;
        /// <summary>
        /// Held only for the span of each using block, through the Read and Write helpers.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<TxChannel, IDanteAudioSource> _txChannelToDanteSource = new Dictionary<TxChannel, IDanteAudioSource>();

        [ImportingConstructor]
        private StubStream(DanteIORegistry danteIoRegistry, RoutingDeviceRegistry routingDeviceRegistry)
        {
            _routingDeviceRegistry = routingDeviceRegistry;

            danteIoRegistry.Sources.ItemsRegistered += OnAudioSourcesRegistered;
            danteIoRegistry.Sources.ItemDeregistered += AudioSourceDeregistered;
        }

        public IDanteAudioSource GetDanteAudioSource(TxChannel txe)
        {
            using(_lock.Read())
            {
                // A channel with no entry returns the null default.
                return _txChannelToDanteSource.TryGetValueOrDefault(txe, null);
            }
        }

        /// <summary>
        /// Returns null as soon as either the device name or the channel name or label fails to
        /// resolve.
        /// </summary>
        public IDanteAudioSource GetDanteAudioSource(string deviceName, string txName)
        {
	        var device = _routingDeviceRegistry.GetDeviceByProvisionalName(deviceName);
	        if(device == null)
	        {
		        return null;
	        }

	        var txe = device.DeviceTxChannels.GetChannelByNameOrLabel(txName);
	        if(txe == null)
	        {
		        return null;
	        }

	        return GetDanteAudioSource(txe);
        }

        private void StartMonitoringDanteSourceSubscriptions(IDanteAudioSource source)
        {
	        using(_lock.Write())
	        {
		        var txe = source.TxChannel;
		        // A duplicate channel throws InvalidOperationException, which leaves
		        // OnAudioSourcesRegistered, so later sources in the same batch are not recorded.
		        if(_txChannelToDanteSource.ContainsKey(txe))
		        {
			        throw new InvalidOperationException("AudioSourceLookup already has a record of Dante audio source " + source);
		        }

		        _txChannelToDanteSource[txe] = source;
	        }

	        // Raised outside the write lock: a handler calling GetDanteAudioSource would otherwise
	        // try to take a read lock while the write lock is held, which a default
	        // ReaderWriterLockSlim rejects with LockRecursionException.
	        RaiseAudioSourcesRegistered(new RegistrationEventArgs<IDanteAudioSource>(source));
        }

        private void UnsubscribeFromTxSubsChanges(IDanteAudioSource source)
        {
	        using(_lock.Write())
	        {
		        var txChannel = source.TxChannel;
		        // A source without a TxChannel throws here, and nothing is removed from the map.
		        if(txChannel == null)
		        {
			        throw new ArgumentException("Dante audio source has no TxChannel attached", "danteAudioSource");
		        }

		        _txChannelToDanteSource.Remove(txChannel);
	        }
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioSource>> AudioSourcesRegistered;

        private void RaiseAudioSourcesRegistered(RegistrationEventArgs<IDanteAudioSource> args)
        {
	        var handlers = AudioSourcesRegistered;
	        if(handlers != null)
	        {
		        handlers(this, args);
	        }
        }

        private void OnAudioSourcesRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
        {
	        foreach(var adr in e.Item.All)
	        {
		        StartMonitoringDanteSourceSubscriptions(adr.Routable);
	        }
        }

        private void AudioSourceDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> e)
        {
	        UnsubscribeFromTxSubsChanges(e.Item.Routable);
        }
    }
}

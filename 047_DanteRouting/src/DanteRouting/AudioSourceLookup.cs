/*
 * Keeps a shared map from a device and transmit channel key to its Dante audio source, and answers
 * lookups by device name and channel name or label. The IO registry's Sources events drive the
 * map: parentVersion calls AddSource and childUrl calls RemoveSource. A lookup resolves the device
 * through the device registry, then the channel on that device, builds a SelectionSet key and
 * reads the map inside a scope taken on sourcesLock. Adding a source raises SourceAdded after that
 * scope ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     Looks up Dante audio sources by device and transmit channel name.
    ///     Call GetDanteAudioSource to look up the audio source of a transmit channel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class AudioSourceLookup
    {
        /// <summary>
        /// Every read or write of sources happens inside a scope that RegistryTableStubLoader
        /// obtains on this lock.
        /// </summary>
        private readonly ReaderWriterLockSlim sourcesLock = new ReaderWriterLockSlim();

        readonly RoutingDeviceRegistry deviceRegistry;
        /// <summary>
        /// AddSource and RemoveSource derive the key from the source through
        /// ContextTable.ConnectWindow, while GetDanteAudioSource builds it from device and channel,
        /// so a lookup only hits when both ways produce equal keys.
        /// </summary>
        private readonly Dictionary<SelectionSet, IDanteAudioSource> sources
            = new Dictionary<SelectionSet, IDanteAudioSource>();

        [ImportingConstructor]
        AudioSourceLookup([Import] DanteIORegistry ioRegistry, [Import] RoutingDeviceRegistry  deviceRegistry)
        {
            this.deviceRegistry = deviceRegistry;
            ioRegistry.Sources.parentVersion    += SourcesOnRegistered;
            ioRegistry.Sources.childUrl += SourcesOnUnregistered;
        }

        public IDanteAudioSource GetDanteAudioSource(String deviceName, String channelName)
        {
            // An unknown device or channel returns null before the lock is touched.
            var device = deviceRegistry.GetDeviceByProvisionalName(deviceName);
            if (device == null)
                return null;
            var txChannel = device.DeviceTxChannels.GetChannelByNameOrLabel(channelName);
            if (txChannel == null) return null;
            var key = new SelectionSet(device, txChannel);
            using (RegistryTableStubLoader.ConnectWindow(this.sourcesLock))
                return this.sources.TryGetValue(key, out var source) ? source : null;
        }

        void AddSource(IDanteAudioSource source)
        {
            SelectionSet key;
            using (RegistryTableStubLoader.TestStream(this.sourcesLock))
            {
                key = ContextTable.ConnectWindow(source);
                // A duplicate key throws InvalidOperationException, leaving the map unchanged and
                // raising no event.
                if (sources.ContainsKey(key))
                    throw new InvalidOperationException("AudioSourceLookup already has a record of Dante audio source " + key);
                sources[key] = source;
            }

            // Raised after the lock scope closes, so a handler that calls back into this class
            // does not re-enter a ReaderWriterLockSlim that uses the default no-recursion policy.
            OnSourceAdded(new RegistrationEventArgs<IDanteAudioSource>(source));
        }

        void RemoveSource(IDanteAudioSource source)
        {
            // Removing a key that is absent does nothing, and removals raise no event.
            using (RegistryTableStubLoader.TestStream(this.sourcesLock))
                sources.Remove(ContextTable.ConnectWindow(source));
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioSource>> SourceAdded;

        void OnSourceAdded(RegistrationEventArgs<IDanteAudioSource> e)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            var c = SourceAdded;
            c?.Invoke(this, e);
        }

        void SourcesOnRegistered(Object sender, RegistrationEventArgs<RoutingEngine.ProjectSiteRegistryTree<IDanteAudioSource>> e)
        {
            AddSource(e.Item.DetachBookmark);
        }

        void SourcesOnUnregistered(Object sender, RegistrationEventArgs<RoutingEngine.ProjectSiteRegistryTree<IDanteAudioSource>> e)
        {
            RemoveSource(e.Item.DetachBookmark);
        }
    }
}

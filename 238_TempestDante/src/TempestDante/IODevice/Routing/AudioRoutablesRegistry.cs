/*
 * Keeps one set of audio source and destination wrappers per registered routing device, plus
 * lookups from each Tx or Rx channel to its wrapper. When a device is registered, the class
 * subscribes to its HasValidChannelsChanged event and tries to build the set. Later changes to
 * that flag either build the set or tear it down. Deregistration removes the set and then
 * unsubscribes. All three dictionaries are read and written only while holding syncRoot.
 * BuiltRoutableSourcesAndDests is raised after a new set is built.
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

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILooksUpAudioRoutablesByChannel))]
    [Export(typeof(IBuildsAudioRoutables))]
    internal sealed class AudioRoutablesRegistry : RoutingDevicesConfigComponent,
                                                    ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables
    {
        #region private fields

        /// <summary>
        /// Guards all three dictionaries, so a device's set and its per-channel entries change
        /// together.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests> sourcesAndDestsByDevice = new Dictionary<RoutingDevice, RoutingDeviceAudioSourcesAndDests>();
        /// <summary>
        /// Filled as a side effect of BuildAudioSource while a device's set is built, and emptied
        /// per channel in RemoveRoutingObjects.
        /// </summary>
        private readonly Dictionary<TxChannel, DanteDeviceAudioSource> audioSourcesByTxChannel = new Dictionary<TxChannel, DanteDeviceAudioSource>();
        private readonly Dictionary<RxChannel, DanteDeviceAudioDest> audioDestsByRxChannel = new Dictionary<RxChannel, DanteDeviceAudioDest>();

        #endregion

        #region IBuildsAudioRoutables Members

        public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
        {
            lock(syncRoot)
                return sourcesAndDestsByDevice.ContainsKey(routingDevice);
        }

        public RoutingDeviceAudioSourcesAndDests GetAudioSourcesAndDests(RoutingDevice routingDevice)
        {
            lock(syncRoot)
                return sourcesAndDestsByDevice.TryGetValueOrDefault(routingDevice, null);
        }

        #endregion

        #region ILooksUpAudioRoutablesByChannel Members

        public IDanteAudioSource LookupAudioSource(TxChannel txChannel)
        {
            lock(syncRoot)
                return audioSourcesByTxChannel.TryGetValueOrDefault(txChannel, null);
        }

        public IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
        {
            lock(syncRoot)
                return audioDestsByRxChannel.TryGetValueOrDefault(rxChannel, null);
        }

        #endregion

        protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceRegistered(routingDevice);

            // Subscribing here means later changes to HasValidChannels are handled by
            // RefreshRoutingObjects, whether or not the first build succeeds.
            routingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;

            TryBuildRoutingObjects(routingDevice);
        }

        protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceDeregistered(routingDevice);

            // Tears down first and unsubscribes afterwards, so a flag change arriving in between
            // can still only remove or rebuild through the same locked paths.
            RemoveRoutingObjects(routingDevice);

            routingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
        }

        void RefreshRoutingObjects(RoutingDevice routingDevice)
        {
            // A true flag rebuilds, which does nothing if a set already exists. A false flag
            // removes the set, which does nothing if none was built.
            if(routingDevice.HasValidChannels)
                TryBuildRoutingObjects(routingDevice);
            else
                RemoveRoutingObjects(routingDevice);
        }

        public bool TryBuildRoutingObjects(RoutingDevice routingDevice)
        {
            var hasValidChannels = routingDevice.HasValidChannels;
            // Checked before taking the lock. A device without valid channels gets no set, and
            // false is returned.
            if(!hasValidChannels) return false;

            RoutingDeviceAudioSourcesAndDests sourcesAndDests;

            lock(syncRoot)
            {
                // Prevents building twice. A second call for an already built device returns false
                // and raises no event.
                if(sourcesAndDestsByDevice.ContainsKey(routingDevice)) return false;

                // Select is lazy, so the ToArray calls are what run BuildAudioSource and
                // BuildAudioDest. Those calls write the per-channel dictionaries, which is why
                // this must happen inside the lock.
                var sources = routingDevice.DeviceTxChannels.AllChannels.Select(BuildAudioSource).ToArray<IDanteAudioSource>();
                var dests = routingDevice.DeviceRxChannels.AllChannels.Select(BuildAudioDest).ToArray<IDanteAudioDest>();
                sourcesAndDests = new RoutingDeviceAudioSourcesAndDests(routingDevice, sources, dests);
                sourcesAndDestsByDevice.Add(routingDevice, sourcesAndDests);
            }

            // Raised after the lock is released, so handlers run without holding syncRoot.
            OnBuiltRoutableSourcesAndDests(new RoutingDeviceAudioSourcesAndDestsEventArgs(sourcesAndDests));

            return true;
        }

        void RemoveRoutingObjects(RoutingDevice routingDevice)
        {
            lock(syncRoot)
            {
                var sourcesAndDests = sourcesAndDestsByDevice.TryGetValueOrDefault(routingDevice, null);
                // A device that was never built, or was already removed, is a no-op.
                if(sourcesAndDests == null) return;

                sourcesAndDestsByDevice.Remove(routingDevice);

                // Entries are removed for the channels the device lists now, one per Tx channel
                // and likewise for Rx below.
                foreach(var txChannel in routingDevice.DeviceTxChannels.AllChannels)
                    if(audioSourcesByTxChannel.TryGetValueOrDefault(txChannel, null) != null)
                        audioSourcesByTxChannel.Remove(txChannel);

                foreach(var rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                    if(audioDestsByRxChannel.TryGetValueOrDefault(rxChannel, null) != null)
                        audioDestsByRxChannel.Remove(rxChannel);

                // Disposed only after it is no longer reachable through any of the dictionaries.
                sourcesAndDests.Dispose();
            }
        }

        #region IBuildsAudioRoutables Members

        public event EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests;

        private void OnBuiltRoutableSourcesAndDests(RoutingDeviceAudioSourcesAndDestsEventArgs e)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // leave a null delegate to invoke.
            var handler = BuiltRoutableSourcesAndDests;
            if(handler != null) handler(this, e);
        }
        #endregion

        void OnHasValidChannelsChanged(object sender, EventArgs e)
        {
            // The sender is cast directly, so the event must come from a RoutingDevice, as it does
            // for devices subscribed in HandleRoutingDeviceRegistered.
            RefreshRoutingObjects((RoutingDevice)sender);
        }

        DanteDeviceAudioSource BuildAudioSource(TxChannel txChannel)
        {
            // The indexer replaces any existing wrapper for this channel, and the assignment
            // expression returns the new wrapper to the Select that called it.
            return audioSourcesByTxChannel[txChannel] = new DanteDeviceAudioSource(txChannel);
        }

        DanteDeviceAudioDest BuildAudioDest(RxChannel rxChannel)
        {
            return audioDestsByRxChannel[rxChannel] = new DanteDeviceAudioDest(rxChannel);
        }
    }
}

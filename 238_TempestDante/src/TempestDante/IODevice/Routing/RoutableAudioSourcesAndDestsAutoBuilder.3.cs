/*
 * Keeps audio source and destination objects for the channels of each registered routing device.
 * Registering a device subscribes to its HasValidChannelsChanged event and tries a build at once;
 * each later change either builds or tears down, depending on HasValidChannels. A device is built
 * only when its channels are valid, and its entries go when they turn invalid or the device is
 * deregistered. The set of built devices and both channel dictionaries change only under syncRoot,
 * so a lookup sees either all of a device's entries or none. One shared instance serves both
 * exported interfaces.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Watches for <see cref="RoutingDevice"/>s and uses their channels to build AudioRoutables.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILooksUpAudioRoutablesByChannel))]
    [Export(typeof(IBuildsAudioRoutables))]
    internal sealed class RoutableAudioSourcesAndDestsAutoBuilder : RoutingDevicesConfigComponent, ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables
    {
        // This lock must be help to acces all these member objects.
        private readonly object syncRoot = new object();
        /// <summary>
        /// Devices whose channels currently have entries in both dictionaries, so that building and
        /// tearing down happen at most once per device.
        /// </summary>
        private readonly HashSet<RoutingDevice> builtDevices = new HashSet<RoutingDevice>();
        /// <summary>
        /// Each key maps to the object built for it; the indexer assignment during a build replaces
        /// any entry already stored for an equal channel.
        /// </summary>
        private readonly Dictionary<TxChannel, VectorTypeMethodTree> audioSources = new Dictionary<TxChannel, VectorTypeMethodTree>();
        private readonly Dictionary<RxChannel, ComponentSettingsMethodTree> audioDests = new Dictionary<RxChannel, ComponentSettingsMethodTree>();

        public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
            lock (syncRoot)
            {
                return builtDevices.Contains(routingDevice);
            }
        }

        public IDanteAudioSource LookupAudioSource(TxChannel txChannel)
        {
            PriroraAssert.Assert(txChannel != null);
            lock (syncRoot)
            {
                // Null means the channel's device has not been built yet or has been torn down.
                return DictionaryHelperFunctions.TryGetValueOrDefault(audioSources, txChannel, null);
            }
        }

        public IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
        {
            PriroraAssert.Assert(rxChannel != null);
            lock (syncRoot)
            {
                return DictionaryHelperFunctions.TryGetValueOrDefault(audioDests, rxChannel, null);
            }
        }

        protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceRegistered(routingDevice);
            // Subscribing before the first attempt means that a device whose channels are not
            // valid yet (TryBuildRoutingObjects returns false) is still built once its
            // HasValidChannelsChanged event reports them valid.
            routingDevice.HasValidChannelsChanged += HandleHasValidChannelsChanged;
            TryBuildRoutingObjects(routingDevice);
        }

        protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceDeregistered(routingDevice);
            // Entries are removed on deregistration even if the device's channels are still valid;
            // unsubscribing afterwards stops further build or teardown calls for this device.
            TearDownDeviceRoutingObjects(routingDevice);
            routingDevice.HasValidChannelsChanged -= HandleHasValidChannelsChanged;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");
        
        private void UpdateRoutingObjects(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
            // The same handler covers both directions of the change, so a device that loses and
            // regains valid channels is torn down and then rebuilt with new objects.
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
            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("{0} called for {1}.", nameof(TryBuildRoutingObjects), routingDevice));

            // Be sure the device has had its Tx and Rx channels initialized.
            if (!routingDevice.HasValidChannels)
            {
                // If we aren't ready to build, stop.
                return false;
            }

            lock (syncRoot)
            {
                // A second build for the same device returns false and creates nothing, so
                // repeated registrations or events cause no duplicates; true means this call did
                // the build.
                if (builtDevices.Contains(routingDevice))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("Routables have already been registered against {0}.", routingDevice));
                    return false;
                }
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("Registering routables against {0}.", routingDevice));

                // One source per Tx channel and one destination per Rx channel; a device with 2 Tx
                // and 4 Rx channels adds 2 and 4 entries.
                foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    audioSources[txChannel] = new VectorTypeMethodTree(txChannel);
                }
                foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                {
                    audioDests[rxChannel] = new ComponentSettingsMethodTree(rxChannel);
                }
                builtDevices.Add(routingDevice);
            }

            return true;
        }

        private void TearDownDeviceRoutingObjects(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("{0} called for {1}", nameof(TearDownDeviceRoutingObjects), routingDevice));

            lock (syncRoot)
            {
                // Tearing down an unbuilt device, such as on an invalid-channels event before any
                // build, does nothing.
                if (!builtDevices.Contains(routingDevice))
                {
                    return;
                }

                // Remove entries from the dictionaries.
                builtDevices.Remove(routingDevice);
                // Keys are taken from the device's channel collections as they are when teardown
                // runs.
                foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    if (DictionaryHelperFunctions.TryGetValueOrDefault(audioSources, txChannel, null) != null)
                    {
                        audioSources.Remove(txChannel);
                    }
                }
                foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                {
                    if (DictionaryHelperFunctions.TryGetValueOrDefault(audioDests, rxChannel, null) != null)
                    {
                        audioDests.Remove(rxChannel);
                    }
                }
            }
        }

        /// <summary>
        /// The handler is attached only to RoutingDevice instances in
        /// HandleRoutingDeviceRegistered, which the cast relies on.
        /// </summary>
        private void HandleHasValidChannelsChanged(object sender, EventArgs e)
        {
            UpdateRoutingObjects((RoutingDevice)sender);
        }
    }
}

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

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Listens for TempestRouting<see cref="RoutingDevice"/>
    /// instances being registered in or deregistered from the runtime environment.  Maps between
    /// Dante transmit and receive channels and Danube DSP system input and output channels.
    /// This class implements the interface required by <see cref="DanteCombinedToSharcProcessorSoundConnector"/>.
    /// </summary>
    [Export(typeof(IBuildsAudioRoutables))]
    [Export(typeof(ILooksUpAudioRoutablesByChannel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed internal class GroupStackDatabaseEditor :
        RoutingDevicesConfigComponent, ILooksUpAudioRoutablesByChannel, IBuildsAudioRoutables
    {
        /// <summary>
        /// Object used for synchronisation of all other members of type.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Devices whose channels currently have entries in audioSources and audioDests; all three
        /// collections change together under syncObject.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<RoutingDevice> devicesWithRoutables =
            new System.Collections.Generic.HashSet<RoutingDevice>();

        private readonly Dictionary<TxChannel, VectorEventArgsDatabaseEditor> audioSources =
            new Dictionary<TxChannel, VectorEventArgsDatabaseEditor>();

        private readonly Dictionary<RxChannel, ToolbarContextDatabaseEditor> audioDests  =
            new Dictionary<RxChannel, ToolbarContextDatabaseEditor>();

        /// <summary>
        /// Default CTor.
        /// </summary>
        public GroupStackDatabaseEditor()
        {

        }


        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");

        /// <summary>
        /// See interface documentation for usage.
        /// </summary>
        public bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
        {
            // Lookups take the lock, so a query made during a build or teardown waits for it and
            // then sees the finished state.
            PriroraAssert.Assert(routingDevice != null);
            lock (syncObject)
            {
                return devicesWithRoutables.Contains(routingDevice);
            }
        }

        /// <summary>
        /// <see cref="ILooksUpAudioRoutablesByChannel.LookupAudioSource"/>.
        /// </summary>
        public IDanteAudioSource LookupAudioSource(TxChannel txChannel)
        {
            PriroraAssert.Assert(txChannel != null);
            lock (syncObject)
            {
                // Returns null for an unknown channel or one whose device has been torn down.
                return audioSources.TryGetValueOrDefault(txChannel, null);
            }
        }

        /// <summary>
        /// <see cref="ILooksUpAudioRoutablesByChannel.LookupAudioDest"/>.
        /// </summary>
        public IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
        {
            PriroraAssert.Assert(rxChannel != null);
            lock (syncObject)
            {
                return audioDests.TryGetValueOrDefault(rxChannel, null);
            }
        }

        protected override void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceRegistered(routingDevice);
            // Subscribing before the first build attempt means a device whose channels are not yet
            // valid at registration still gets its routables once HasValidChannelsChanged fires.
            routingDevice.HasValidChannelsChanged += HandleHasValidChannelsChanged;
            TryBuildRoutingObjects(routingDevice);
        }

        protected override void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
        {
            base.HandleRoutingDeviceDeregistered(routingDevice);
            // Tear down before unsubscribing, so the device's entries are removed while its
            // channel collections can still be enumerated to find them.
            TearDownDeviceRoutingObjects(routingDevice);
            routingDevice.HasValidChannelsChanged -= HandleHasValidChannelsChanged;
        }

        /// <summary>
        /// Makes the maps follow the device's current HasValidChannels: valid builds the entries
        /// (ignored if already built), invalid removes them (ignored if none exist).
        /// </summary>
        private void UpdateDeviceRoutingObjects(RoutingDevice routingDevice)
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

        /// <summary>
        /// Attempts to create and register local routing objects that map to
        /// the TempestRouting<see cref="RoutingDevice"/> by creating objects that implement
        /// <see cref="IDanteAudioSource"/> and <see cref="IDanteAudioDest"/> and associating
        /// these with the existing Dante transmit and receive channels.
        /// 
        /// If this method is called repeatedly the second and subsequent calls are ignored.
        /// </summary>
        /// <returns>If successful returns true.  Returns false if called repeatedly.</returns>
        public bool TryBuildRoutingObjects(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            traceSource.TraceEvent(TraceEventType.Information, 0,
                        $"{nameof(TryBuildRoutingObjects)} called for {routingDevice}.");

            // Checked outside the lock, so validity can change before the lock is taken; the
            // HasValidChannelsChanged handler then calls build or tear down again to settle the
            // state.
            if (!routingDevice.HasValidChannels)
            {
                return false;
            }

            lock (syncObject)
            {
                // devicesWithRoutables is the only record of which devices have entries; it keeps
                // a second build from replacing existing source and dest objects, which lookups
                // may already have handed out.
                if (devicesWithRoutables.Contains(routingDevice))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        $"Routables have already been registered against {routingDevice}.");
                    return false;
                }

                traceSource.TraceEvent(TraceEventType.Information, 0,
                        $"Registering routables against {routingDevice}.");

                // For each valid channel, create a place holder for the eventual
                // sharc processor channels which could be assigned to this input.
                foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    audioSources[txChannel] = new VectorEventArgsDatabaseEditor(txChannel);
                }


                foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                {
                    audioDests[rxChannel] = new ToolbarContextDatabaseEditor(rxChannel);
                }

                // The device is recorded only after both maps are filled, under the same lock, so
                // a caller never sees the device as built while its channels are missing from the
                // maps.
                devicesWithRoutables.Add(routingDevice);
            }
            return true;
        }


        /// <summary>
        /// Attempts to destroy and deregister local routing objects that map to
        /// the TempestRouting<see cref="RoutingDevice"/> by removing objects that implement
        /// <see cref="IDanteAudioSource"/> and <see cref="IDanteAudioDest"/> from their
        /// association with the transmit and receive channels..
        /// 
        /// If this method is called repeatedly the second and subsequent calls are ignored.
        /// </summary>
        private void TearDownDeviceRoutingObjects(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            traceSource.TraceEvent(TraceEventType.Information, 0,
                        $"{nameof(TearDownDeviceRoutingObjects)} called for {routingDevice}");

            lock (syncObject)
            {
                if (!devicesWithRoutables.Contains(routingDevice))
                {
                    return;
                }

                // Removing the device first makes a repeated or concurrent teardown return early
                // at the check above.
                devicesWithRoutables.Remove(routingDevice);

                // Entries are found by enumerating the device's channels as they are now. A
                // channel that is no longer listed keeps its entry in the map.
                foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    // Removing a key that is absent is harmless for Dictionary, so this check only
                    // skips keys that are missing or mapped to null.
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

        /// <summary>
        /// Sender is cast directly; this handler is attached only to RoutingDevice instances at
        /// registration, so the cast holds for events raised by those devices.
        /// </summary>
        private void HandleHasValidChannelsChanged(object sender, EventArgs e)
        {
            UpdateDeviceRoutingObjects((RoutingDevice) sender);
        }

    }
}

/*
 * Keeps a per-device registry of routable audio source and destination objects, one per transmit
 * channel and one per receive channel, built and torn down automatically as routing devices come
 * and go. After Initialise subscribes to the global device events, creating a device hooks its
 * HasValidChannelsChanged event and tries a build, and that event later builds or tears down as
 * channel validity flips. Destroying a device tears it down and unhooks it. The registered-device
 * set and both channel maps are shared state, and every read or write of them happens under
 * syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class RoutableAudioSourcesAndDestsAutoBuilder
    {
        /// <summary>
        /// Guards registeredDevices, audioSources and audioDests together, so a device's
        /// registration and its channel entries change as one step.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly HashSet<RoutingDevice> registeredDevices = new HashSet<RoutingDevice>();
        private readonly Dictionary<TxChannel, QueueDictionaryToolbarProvider> audioSources = new Dictionary<TxChannel, QueueDictionaryToolbarProvider>();
        private readonly Dictionary<RxChannel, PluginTypeToolbarProvider> audioDests = new Dictionary<RxChannel, PluginTypeToolbarProvider>();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");

        public void Initialise()
        {
            // Only devices created after this subscription reach OnDeviceCreated; one that already
            // exists gets objects here only through a direct TryBuildRoutingObjects call.
            Devices.DeviceCreated += OnDeviceCreated;
            Devices.DeviceDestroyed += OnDeviceDestroyed;
        }

        public bool IsDeviceRegistered(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            lock (syncRoot)
            {
                return registeredDevices.Contains(routingDevice);
            }
        }

        public bool TryGetRoutingObjects(RoutingDevice routingDevice,
            out Dictionary<TxChannel, IDanteAudioSource> sources,
            out Dictionary<RxChannel, IDanteAudioDest> dests)
        {
            // IsDeviceRegistered and the GetAudioSource/GetAudioDest calls take syncRoot again;
            // the monitor is re-entrant, so the device cannot be torn down between the check and
            // building both maps.
            lock (this.syncRoot)
            {
                if (IsDeviceRegistered(routingDevice))
                {
                    // Each channel maps to its stored object, or to null if that channel has no
                    // entry, because GetAudioSource falls back to the default.
                    sources = routingDevice.DeviceTxChannels.AllChannels.ToDictionary((TxChannel txChannel) => txChannel,
                        GetAudioSource);
                    dests = routingDevice.DeviceRxChannels.AllChannels.ToDictionary((RxChannel rxChannel) => rxChannel,
                        GetAudioDest);
                    return true;
                }
                sources = null;
                dests = null;
                return false;
            }
        }

        public IDanteAudioSource GetAudioSource(TxChannel txChannel)
        {
            PriroraAssert.Assert(txChannel != null);

            lock (syncRoot)
            {
                return this.audioSources.TryGetValueOrDefault(txChannel);
            }
        }

        public IDanteAudioDest GetAudioDest(RxChannel rxChannel)
        {
            PriroraAssert.Assert(rxChannel != null);

            lock (syncRoot)
            {
                return this.audioDests.TryGetValueOrDefault(rxChannel);
            }
        }

        private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            // Subscribing before the first build attempt means a device whose channels are not yet
            // valid gets its objects later, when the event reports them valid.
            e.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
            TryBuildRoutingObjects(e.RoutingDevice);
        }

        private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            TearDownDeviceRoutingObjects(e.RoutingDevice);
            e.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
        }

        private void OnHasValidChannelsChanged(object sender, EventArgs e)
        {
            var routingDevice = sender as RoutingDevice;
            if (routingDevice != null)
            {
                if (routingDevice.HasValidChannels)
                {
                    TryBuildRoutingObjects(routingDevice);
                }
                else
                {
                    TearDownDeviceRoutingObjects(routingDevice);
                }
            }
        }

        public bool TryBuildRoutingObjects(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(TryBuildRoutingObjects)} called for {routingDevice}.");


            // Checked outside the lock, so an invalid device returns false without touching the
            // registry.
            if (routingDevice.HasValidChannels == false) return false;

            lock (syncRoot)
            {
                // Makes repeated builds harmless: a device that is already registered keeps its
                // existing objects and the call returns false.
                if (registeredDevices.Contains(routingDevice))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"Routables have already been registered against {routingDevice}.");
                    return false;
                }

                trace.TraceEvent(TraceEventType.Information, 0, $"Registering routables against {routingDevice}.");

                foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    // The indexer overwrites any earlier entry for the same channel instead of
                    // throwing on a duplicate key.
                    this.audioSources[txChannel] = new QueueDictionaryToolbarProvider(txChannel);
                }

                foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                {
                    this.audioDests[rxChannel] = new PluginTypeToolbarProvider(rxChannel);
                }

                registeredDevices.Add(routingDevice);
            }

            return true;
        }

        private void TearDownDeviceRoutingObjects(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            trace.TraceEvent(TraceEventType.Information, 0,
                $"{nameof(TearDownDeviceRoutingObjects)} called for {routingDevice}");

            lock (syncRoot)
            {
                // Tearing down an unregistered device, or the same device twice, does nothing.
                if (registeredDevices.Contains(routingDevice) == false) return;

                registeredDevices.Remove(routingDevice);

                foreach (TxChannel txChannel in routingDevice.DeviceTxChannels.AllChannels)
                {
                    // A missing entry is passed as null; the map entry is removed only when
                    // NavigatePane returns true, otherwise it stays even though the device is no
                    // longer registered.
                    if (QueueDictionaryToolbarProvider.NavigatePane(this.audioSources.TryGetValueOrDefault(txChannel), null))
                    {
                        this.audioSources.Remove(txChannel);
                    }
                }

                foreach (RxChannel rxChannel in routingDevice.DeviceRxChannels.AllChannels)
                {
                    if (PluginTypeToolbarProvider.NavigatePane(this.audioDests.TryGetValueOrDefault(rxChannel), null))
                    {
                        this.audioDests.Remove(rxChannel);
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{



    /// <summary>
    /// Registers routable audio sources and destinations for routing devices as they are created and torn down.
    /// </summary>
    /// 
    sealed class RoutableAudioSourcesAndDestsAutoBuilder
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");

        /// <summary>
        /// Used to lock internal data.
        /// </summary>
        private readonly object _transaction = new object();

        /// <summary>
        /// RoutingDevices audio sources and destinatinos have already been registered for.
        /// </summary>
        private readonly HashSet<RoutingDevice> _registeredDevices = new HashSet<RoutingDevice>();
        /// <summary>
        /// Tx audio sources that have been created for a routing device manager.
        /// </summary>
        private readonly Dictionary<TxChannel, TxAudioChannelWrapper> _registeredTxChannels = new Dictionary<TxChannel, TxAudioChannelWrapper>();
        /// <summary>
        /// Rx audio destinations that have been created for a signal routing device manager.
        /// </summary>
        private readonly Dictionary<RxChannel, RxAudioChannelWrapper> _registeredRxChannels = new Dictionary<RxChannel, RxAudioChannelWrapper>();

        /// <summary>
        /// Constructs an instance of <see cref="RoutableAudioSourcesAndDestsAutoBuilder"/> for routing management.
        /// </summary>
        public RoutableAudioSourcesAndDestsAutoBuilder() { }

        public void StartDispatcher()
        {
            Devices.DeviceCreated += OnRoutingDeviceCreated;
            Devices.DeviceDestroyed += OnRoutingDeviceDestroyed;
        }

        public bool IsRegistered(RoutingDevice dev)
        {
            PriroraAssert.Assert(dev != null);
            lock (_transaction)
            {
                return _registeredDevices.Contains(dev);
            }
        }

        public IDanteAudioSource TryGetTxAudioChannel(TxChannel channel)
        {
            PriroraAssert.Assert(channel != null);
            lock (_transaction)
            {
                return _registeredTxChannels.TryGetValueOrDefault(channel, null);
            }
        }

        public IDanteAudioDest TryGetRxAudioChannel(RxChannel channel)
        {
            PriroraAssert.Assert(channel != null);
            lock (_transaction)
            {
                return _registeredRxChannels.TryGetValueOrDefault(channel, null);
            }
        }

        private void OnRoutingDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            // Subscribed before the first build attempt so that a device whose channels become
            // valid later still gets its routables registered.
            e.RoutingDevice.HasValidChannelsChanged += RoutingDevice_HasValidChannelsChanged; ;
            TryBuildRoutingObjects(e.RoutingDevice);
        }
        private void OnRoutingDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            // Torn down before unsubscribing, while the device's channel collections are still
            // used to find the entries to remove.
            TearDownDeviceRoutingObjects(e.RoutingDevice);
            e.RoutingDevice.HasValidChannelsChanged -= RoutingDevice_HasValidChannelsChanged;
        }

        private void RoutingDevice_HasValidChannelsChanged(object sender, EventArgs e)
        {
            // Senders that are not routing devices are ignored.
            if (sender is RoutingDevice)
            {
                var device = (RoutingDevice)sender;

                // Validity flips drive registration both ways, so a device can be built, torn down
                // and rebuilt several times over its life.
                if (device.HasValidChannels)
                    TryBuildRoutingObjects(device);
                else
                    TearDownDeviceRoutingObjects(device);
            }
        }

        /// <summary>
        /// Creates any <see cref="IDanteAudioChannel"/> objects for routing for the given
        /// instance of <see cref="RoutingDevice"/>, if it has properties to support such
        /// object creation.
        /// </summary>
        /// <param name="dev">The device to create the routing objects for.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool TryBuildRoutingObjects(RoutingDevice dev)
        {
            PriroraAssert.Assert(dev != null);
            TraceSource.TraceEvent(TraceEventType.Information, 0, string.Format("{0} called for {1}.", "TryBuildRoutingObjects", dev));
            // Checked outside the lock; a device without valid channels is never registered and
            // the call returns false.
            if (!dev.HasValidChannels)
                return false;

            lock (_transaction)
            {
                // A device is registered at most once; a repeat call keeps the wrappers created
                // the first time and reports false.
                if (_registeredDevices.Contains(dev))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, string.Format("Routables have already been registered against {0}.", dev));
                    return false;
                }
                TraceSource.TraceEvent(TraceEventType.Information, 0, string.Format("Registering routables against {0}.", dev));

                foreach (TxChannel txC in dev.DeviceTxChannels.AllChannels)
                {
                    // Indexer assignment replaces any wrapper already held for the same channel
                    // instead of throwing on a duplicate key.
                    _registeredTxChannels[txC] = new TxAudioChannelWrapper(txC);
                }

                foreach (RxChannel rxC in dev.DeviceRxChannels.AllChannels)
                {
                    _registeredRxChannels[rxC] = new RxAudioChannelWrapper(rxC);
                }

                // Marked registered only after all its channel wrappers exist, so IsRegistered
                // never reports a device whose wrappers are still being added under this lock.
                _registeredDevices.Add(dev);
            }
            return true;
        }

        private void TearDownDeviceRoutingObjects(RoutingDevice dev)
        {
            PriroraAssert.Assert(dev != null);
            TraceSource.TraceEvent(TraceEventType.Information, 0, "{0} called for {1}", "TearDownDeviceRoutingObjects", dev);

            lock (_transaction)
            {
                // Unregistered devices leave the channel maps untouched, which makes repeated
                // teardown harmless.
                if (!_registeredDevices.Contains(dev))
                    return;
                _registeredDevices.Remove(dev);

                // Removal walks the device's current channel list; a channel no longer listed
                // keeps its wrapper in the map.
                foreach (TxChannel txC in dev.DeviceTxChannels.AllChannels)
                {
                    // Only entries present in the map are removed.
                    if (_registeredTxChannels.TryGetValueOrDefault(txC, null) != null)
                        _registeredTxChannels.Remove(txC);
                }

                foreach (RxChannel rxC in dev.DeviceRxChannels.AllChannels)
                {
                    if (_registeredRxChannels.TryGetValueOrDefault(rxC, null) != null)
                        _registeredRxChannels.Remove(rxC);
                }
            }
        }
    }
}

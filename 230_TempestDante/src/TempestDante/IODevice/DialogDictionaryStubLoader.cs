using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice.Routing;
using System;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// Waits until a routing device has its Rx and Tx channel lists, then calls the callback,
    /// repeating until the callback returns true.
    /// </summary>
    internal sealed class DialogDictionaryStubLoader {
        public delegate bool ContextHelperStubLoader();

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogDictionaryStubLoader"/> class.
        /// </summary>
        public DialogDictionaryStubLoader(IHasRoutingDevice owner, Func<bool> callback) {
            this.owner = owner;
            channelsObtainedCallback = callback;

            // Binding under the lock keeps events that fire during construction from running
            // before the initial check.
            lock (this.syncRoot) {
                // Bind events.
                this.owner.RoutingDeviceChanged += OnRoutingDeviceChanged;

                // Attempt to bind the routing device.
                if (TryBindRoutingDevice()) {
                    // Handle the device already having obtained its channels.
                    CheckChannelsObtained();
                }
            }
        }
        /// <summary>
        /// Set to true only when the callback returns true; after that every check returns at once.
        /// </summary>
        private bool handled;
        private readonly IHasRoutingDevice owner;
        private readonly Func<bool> channelsObtainedCallback;
        private readonly object syncRoot = new object();
        private RoutingDevice boundDevice;

        private void CheckChannelsObtained() {
            RoutingDevice device = null;
            try {
                if (handled) {
                    return;
                }

                device = owner.RoutingDevice;
                if (device == null) {
                    return;
                }

                if (!device.CapabilitiesQueried) {
                    return;
                }

                // A direction with zero channels counts as obtained, so a device with only Rx or
                // only Tx channels still completes.
                if (device.RxChannelCount == 0 || device.DeviceRxChannels.HasObtainedChannels) {
                    if (device.TxChannelCount == 0 || device.DeviceTxChannels.HasObtainedChannels) {
                        handled = channelsObtainedCallback();
                    }
                }
            }
            finally {
                // Unsubscribing from all events happens only after success; if the callback
                // returns false, the owner event stays subscribed so a later device change can
                // retry.
                if (handled && device != null) {
                    owner.RoutingDeviceChanged -= OnRoutingDeviceChanged;

                    device.DeviceRxChannels.HasObtainedChannelsChanged -= OnRxChannelsObtainedChanged;
                    device.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsObtainedChanged;
                }
            }
        }

        /// <summary>
        /// Each call adds handlers again, so a device seen twice gets duplicate subscriptions; each
        /// handler removes itself once it fires.
        /// </summary>
        private bool TryBindRoutingDevice() {
            var device = owner.RoutingDevice;
            if (boundDevice != null && boundDevice != device) {
                boundDevice.DeviceRxChannels.HasObtainedChannelsChanged -= OnRxChannelsObtainedChanged;
                boundDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsObtainedChanged;
            }
            boundDevice = device;
            if (device == null) {
                return false;
            }

            // LOCK: Must be called under lock.
            device.DeviceRxChannels.HasObtainedChannelsChanged += OnRxChannelsObtainedChanged;
            device.DeviceTxChannels.HasObtainedChannelsChanged += OnTxChannelsObtainedChanged;
            return true;
        }

        private void OnRoutingDeviceChanged(object sender, EventArgs e) {
            lock (this.syncRoot) {
                // Attempt to bind the device if it hasn't previously been bound and it can now be bound,
                // and immediately handle whether it was able to have all of the names,
                // sinces the presence of a second device channel change is unlikely if this event happened.
                if (TryBindRoutingDevice()) {
                    CheckChannelsObtained();
                }
            }
        }

        private void OnRxChannelsObtainedChanged(object sender, EventArgs e) {
            lock (this.syncRoot) {
                // We no longer need notifications of Rx device changes.
                ((DeviceRxChannels)sender).HasObtainedChannelsChanged -= OnRxChannelsObtainedChanged;

                // Check if all the routing device's names are obtained.
                CheckChannelsObtained();
            }
        }

        private void OnTxChannelsObtainedChanged(object sender, EventArgs e) {
            lock (this.syncRoot) {
                // We no longer need notifications of Tx device changes.
                ((DeviceTxChannels)sender).HasObtainedChannelsChanged -= OnTxChannelsObtainedChanged;

                // Check if all the routing device's names are obtained.
                CheckChannelsObtained();
            }
        }
    }
}

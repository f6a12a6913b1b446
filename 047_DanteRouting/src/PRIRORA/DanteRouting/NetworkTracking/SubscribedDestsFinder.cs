using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using static System.String;
using static SolteRen.Routing.Device;
using static SolteRen.Routing.RxChannel;
using static SolteRen.Routing.TxChannel;

namespace PRIRORA.DanteRouting.NetworkTracking
{
    /// <summary>
    /// Finds Dante audio dests subscribed to the given source.
    /// </summary>
    public sealed class SubscribedDestsFinder
        : DisposableObject
    {
        private PRIRORA.DanteDotNet.Routing.RoutingDevice hostDevice;
        private readonly string deviceName;
        private readonly Dictionary<int, string> txLabels;
        private readonly string channelName;

        public SubscribedDestsFinder(
            IDanteAudioSource source)
        {
            var txChannel = source.TxChannel;
            hostDevice = txChannel.HostDevice;
            // A source without a host device leaves the names unset; the guard in
            // DestIsSubscribedToSource then makes every dest report false.
            if (hostDevice is null)
            {
                // Fail silently. Disposing sets hostDevice null.
                return;
            }

            deviceName = hostDevice.Names.Name;
            txLabels = txChannel.Labels;
            channelName = txChannel.Name;
        }
        
        /// <summary>
        /// Finds Rx channels whose subscription matches the source.
        /// </summary>
        /// <param name="dests">Indicates where too look for Rx channels.</param>
        public IEnumerable<IDanteAudioDest> FindSubscribedDests(IEnumerable<IDanteAudioDest> dests) =>
            dests.Where(DestIsSubscribedToSource);

        /// <summary>
        /// Determines whether the Rx channel subscription of the given dest matches the source.
        /// </summary>
        /// <param name="dest">Indicates where too look for the Rx channel.</param>
        public bool DestIsSubscribedToSource(IDanteAudioDest dest)
        {
            if (hostDevice is null)
            {
                // Fail silently.
                return false;
            }

            var rxChannel = dest.RxChannel;
            var subscriptionChannelName = rxChannel.SubscriptionChannelName;

            // A channel name mismatch can still match when the subscription names one of the
            // transmit channel's labels.
            if (!Equals(channelName, subscriptionChannelName))
            {
                // If the subscription doesnt refer to a valid channel, exit now.
                if (txLabels.Count == 0)
                {
                    return false;
                }

                // If the subscription isnt the same as the "active_tx_label_converted" specified subscriptionChannelName, exit now.
                // This indicates our Rx channel subscritpion cannot match any Tx channel on this device
                // because it points to some other channel name.
                // This will mean no custom route exists. We also know this is a device so it did not
                // point to the ".self" device.
                if (!txLabels.Values.Any(label => Equals(label, subscriptionChannelName)))
                {
                    return false;
                }
            }

            var subscriptionDeviceName = rxChannel.SubscriptionDeviceName;
            // Device names must match as well; the channel check alone is not enough.
            if (Equals(deviceName, subscriptionDeviceName))
            {
                return true;
            }

            // "." names the receiver's own device, so it only matches when that device is this
            // source's host, compared by reference.
            return rxChannel.SubscriptionDeviceName == "." && rxChannel.HostDevice == hostDevice;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Clearing the device turns every later DestIsSubscribedToSource call into
                    // false.
                    hostDevice = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}

/*
 * Tracks which imported requestors currently ask for global transmit buffering. When that set
 * changes between empty and non-empty, it starts or stops buffering on every device in the
 * registry. The constructor subscribes to each requestor's RequestedStateChanged event. The
 * handler reads the requestor's RequestedState and updates the set under a lock. The converter
 * passes itself as the requestor to each device's TxBuffer, so a device sees a single requestor
 * standing for all global requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Starts transmit buffering on all devices while any requestor asks for global buffering, and stops it when none does.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ToolboxConverter : IServerBootstrapComponent
    {
        private readonly ImageEventArgs deviceRegistry;
        /// <summary>
        /// Holds the requestors currently asking for buffering, and also serves as the lock for
        /// every update.
        /// </summary>
        private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> bufferingRequestors = new HashSet<IRequestsGlobalRenraTroTxBuffering>();
        [ImportingConstructor]
        ToolboxConverter([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requestors,
                                ImageEventArgs deviceRegistry)
        {
            this.deviceRegistry = deviceRegistry;
            foreach (IRequestsGlobalRenraTroTxBuffering requestor in requestors)
            {
                requestor.RequestedStateChanged += OnRequestedStateChanged;
            }
        }
        private Action<RenraTroDevice> GetBufferingAction(bool isBuffering)
        {
            if (isBuffering)
                return StartBuffering;
            else
                return StopBuffering;
        }
        private void UpdateRequestor(IRequestsGlobalRenraTroTxBuffering requestor)
        {
            lock (this.bufferingRequestors)
            {
                // Only a change between empty and non-empty reaches the devices. For example, a
                // second requestor turning on moves the count from 1 to 2; both flags stay true,
                // so nothing is sent.
                bool wasBuffering = this.bufferingRequestors.Count > 0;

                if (requestor.RequestedState)
                {
                    // A repeated add or the removal of an absent requestor returns early, so
                    // duplicate events leave the devices unchanged.
                    if (!this.bufferingRequestors.Add(requestor))
                        return;
                }
                else
                {
                    if (!this.bufferingRequestors.Remove(requestor))
                        return;
                }

                bool isBuffering = this.bufferingRequestors.Count > 0;

                if (wasBuffering == isBuffering)
                    return;

                Action<RenraTroDevice> action = GetBufferingAction(isBuffering);

                // Only devices in the registry at this moment are updated, and they are updated
                // while the lock is held.
                foreach (var txMacResult in this.deviceRegistry.AllDevices)
                {
                    action(txMacResult);
                }
            }
        }

        private void OnRequestedStateChanged(object sender, EventArgs e)
        {
            // The sender is cast directly, so an event raised by any other sender type throws
            // InvalidCastException.
            UpdateRequestor(((IRequestsGlobalRenraTroTxBuffering)sender));
        }
        private void StartBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StartBuffering(this);
        }
        private void StopBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StopBuffering(this);
        }
    }
}

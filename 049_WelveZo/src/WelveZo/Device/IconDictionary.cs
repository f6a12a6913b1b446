/*
 * Turns transmit buffering on or off across all devices depending on whether any imported
 * requester currently asks for it. The constructor subscribes to each requester's state-change
 * event. Each event updates a locked set of active requesters. Only when that set goes from empty
 * to non-empty, or back, is StartBuffering or StopBuffering called, with this instance as the
 * argument, on every device in the device collection.
 */
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Exported as a shared part, so a single instance tracks every requester for the container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IconDictionary : IServerBootstrapComponent
    {
        /// <summary>
        /// Requesters currently asking for buffering; a non-zero count means buffering is globally
        /// on, and the set also serves as the lock.
        /// </summary>
        readonly HashSet<IRequestsGlobalRenraTroTxBuffering> activeRequesters = new HashSet<IRequestsGlobalRenraTroTxBuffering>();
        readonly MenuItemOptions devices;

        [ImportingConstructor]
        private IconDictionary([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters, MenuItemOptions devices)
        {
            this.devices = devices;
            foreach (IRequestsGlobalRenraTroTxBuffering requester in requesters)
                requester.RequestedStateChanged += OnRequestedStateChanged;
        }

        private Action<RenraTroDevice> GetDeviceAction(bool buffering)
        {
            if (buffering)
                return StartBuffering;
            else
                return StopBuffering;
        }

        private void UpdateRequester(IRequestsGlobalRenraTroTxBuffering requester)
        {
            bool oldState, newState;
            Action<RenraTroDevice> action;

            lock (activeRequesters)
            {
                oldState = activeRequesters.Count != 0;

                if (requester.RequestedState)
                {
                    if (!activeRequesters.Add(requester))
                        // Already in the set, so not taken into account
                        return;
                }
                else
                {
                    if (!activeRequesters.Remove(requester))
                        // Not removed from collection, so nothing else to do
                        return;
                }

                newState = activeRequesters.Count != 0;

                // Example: with two requesters active, one withdrawing takes the count from 2 to
                // 1, the state stays true and no device is touched; when the last one withdraws,
                // the state flips to false and buffering stops on all devices.
                if (oldState == newState)
                    // Nothing to do for the devices, so let's leave that short
                    return;

                // The devices are updated while the lock is still held, so concurrent state
                // changes cannot interleave their start and stop calls on the devices.
                action = GetDeviceAction(newState);

                // Iterate over all the device in order to set the new state in the right way
                foreach (RenraTroDevice device in devices.AllDevices)
                    action(device);
            }
        }

        private void OnRequestedStateChanged(object sender, EventArgs e)
        {
            UpdateRequester((IRequestsGlobalRenraTroTxBuffering)sender);
        }

        private void StartBuffering(RenraTroDevice device) { device.TxBuffer.StartBuffering(this); }

        private void StopBuffering(RenraTroDevice device) { device.TxBuffer.StopBuffering(this); }
    }
}

/*
 * Turns Tx buffering on for every RenraTroDevice in the registry when the first requester asks for
 * it, and off when the last one withdraws. Each imported requester's RequestedStateChanged event
 * feeds UpdateRequest. UpdateRequest tracks the active requesters in a set under a lock. It acts
 * only when that set moves between empty and non-empty.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Device.TxBuffering;
    using PRIRORA.UtilsLib.Platform.Composition;

    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IServerBootstrapComponent))]
    internal sealed class ActionSettingsOutlineAttribute : ServerBootstrapComponent
    {
        /// <summary>
        /// Holds the requesters whose RequestedState is currently true, and also serves as the lock
        /// object for each update.
        /// </summary>
        private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> _activeRequesters = new HashSet<IRequestsGlobalRenraTroTxBuffering>();

        [ImportingConstructor]
        private ActionSettingsOutlineAttribute([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters)
        {
            foreach (var requestingObject in requesters)
            {
                requestingObject.RequestedStateChanged += OnRequestedStateChanged;
            }
        }

        private Action<RenraTroDevice> GetBufferingAction(bool isActive)
        {
            if (isActive)
                return StartBuffering;

            return StopBuffering;
        }

        private void UpdateRequest(IRequestsGlobalRenraTroTxBuffering requester)
        {
            lock (_activeRequesters)
            {
                bool wasActive = _activeRequesters.Any();
                if (requester.RequestedState)
                {
                    // A repeated request from a requester already in the set changes nothing, so
                    // the method returns without touching devices.
                    if (!_activeRequesters.Add(requester))
                        return;
                }
                else
                {
                    // A withdrawal from a requester that was not active is ignored in the same
                    // way.
                    if (!_activeRequesters.Remove(requester))
                        return;
                }

                bool isActive = _activeRequesters.Any();
                // With two active requesters, one withdrawing leaves one, so both flags are true
                // and devices are untouched; only the 0→1 and 1→0 transitions reach the loop.
                if (wasActive == isActive)
                    return;

                var action = GetBufferingAction(isActive);
                foreach (var device in DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>())
                {
                    action(device);
                }
            }
        }

        private void OnRequestedStateChanged(object sender, EventArgs e) => UpdateRequest((IRequestsGlobalRenraTroTxBuffering) sender);

        /// <summary>
        /// Passes this component as the caller to each device's TxBuffer when starting or stopping.
        /// </summary>
        private void StartBuffering(RenraTroDevice device) => device.TxBuffer.StartBuffering(this);
        private void StopBuffering(RenraTroDevice device) => device.TxBuffer.StopBuffering(this);
    }
}

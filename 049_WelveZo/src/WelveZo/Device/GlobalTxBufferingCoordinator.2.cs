using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// One shared instance, so every requester feeds the same set and devices see a single
    /// buffering owner.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GlobalTxBufferingCoordinator : ServerBootstrapComponent
    {
        /// <summary>
        /// Holds only requesters currently asking for buffering; an empty set means devices should
        /// not be buffering.
        /// </summary>
        private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> bufferingRequesters = new HashSet<IRequestsGlobalRenraTroTxBuffering>();                  //  Must be modified inside of a lock

        [ImportingConstructor]
        private GlobalTxBufferingCoordinator([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters)
        {
            // Subscribes once at construction; requesters that never raise the event are never
            // counted.
            foreach (IRequestsGlobalRenraTroTxBuffering requester in requesters)
                requester.RequestedStateChanged += OnRequestedStateChanged;
        }

        private Action<RenraTroDevice> GetBufferingAction(bool startBuffering)
        {
            if (startBuffering)
                return StartBuffering;
            return StopBuffering;
        }

        private void UpdateRequest(IRequestsGlobalRenraTroTxBuffering requester)
        {
            lock (bufferingRequesters)
            {
                // Captured before the change so only a zero-to-one or one-to-zero transition
                // touches the devices.
                bool wasBuffering = bufferingRequesters.Count != 0;

                if (requester.RequestedState)
                {
                    // A repeated request from the same requester is ignored, so three requests
                    // from one requester still need just one withdrawal.
                    if (!bufferingRequesters.Add(requester))                        //  Slave already exists
                        return;                                                     //  --> no change in the master's Tx buffering state   ==>   return
                }
                else
                {
                    // Withdrawing a request that was never counted changes nothing.
                    if (!bufferingRequesters.Remove(requester))                     //  Slave does not exist
                        return;                                                     //  --> no change in the master's Tx buffering state   ==>   return
                }

                bool isBuffering = bufferingRequesters.Count != 0;

                if (wasBuffering == isBuffering)                                    //  Number of slaves requesting Tx buffering did not change, i.e. master's Tx buffering state unchanged
                    return;                                                         //  --> return

                // Devices are called inside the lock so a start and a stop cannot interleave
                // across devices.
                Action<RenraTroDevice> action = GetBufferingAction(isBuffering);
                foreach (RenraTroDevice device in DeviceRegistry.Instance.AllDevices)
                    action(device);
            }
        }

        private void OnRequestedStateChanged(object sender, EventArgs e)
        {
            // The sender must be an IRequestsGlobalRenraTroTxBuffering, or the cast throws.
            UpdateRequest((IRequestsGlobalRenraTroTxBuffering)sender);
        }

        private void StartBuffering(RenraTroDevice device)
        {
            // Passes this coordinator as the owner, so the matching stop call names the same
            // owner.
            device.TxBuffer.StartBuffering(this);
        }

        private void StopBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StopBuffering(this);
        }
    }
}

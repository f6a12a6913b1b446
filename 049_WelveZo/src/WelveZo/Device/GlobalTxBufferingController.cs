/*
 * Keeps the set of requesters that currently want global transmit buffering, and starts or stops
 * buffering on every RenraTroDevice when that set changes between empty and non-empty. The
 * constructor subscribes to each imported requester's change event. Each event calls
 * UpdateRequester, which updates the set under a lock. Only on such a transition does it apply
 * StartBuffering or StopBuffering to each device in DeviceRegistry, passing this controller as the
 * token.
 */
namespace PRIRORA.WelveZo.Device
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Device.TxBuffering;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GlobalTxBufferingController : ServerBootstrapComponent
    {
        /// <summary>
        /// Holds the requesters whose RequestedState is true, and is also the lock object for every
        /// update.
        /// </summary>
        private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> activeRequesters = new HashSet<IRequestsGlobalRenraTroTxBuffering>();

        [ImportingConstructor]
        private GlobalTxBufferingController([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters)
        {
            // Only subscribes: a requester that is already requesting when composed is not counted
            // until it raises its event.
            foreach (IRequestsGlobalRenraTroTxBuffering transmitter in requesters)
            {
                transmitter.RequestedStateChanged += this.OnRequestedStateChanged;
            }
        }

        private System.Action<RenraTroDevice> GetBufferingAction(bool startBuffering)
        {
            // Start buffering requests
            if (startBuffering)
            {
                return this.StartDeviceBuffering;
            }

            // Stop buffering requests
            return this.StopDeviceBuffering;
        }

        private void UpdateRequester(IRequestsGlobalRenraTroTxBuffering requester)
        {
            lock (this.activeRequesters)
            {
                // Determine whether any requester was active before this change.
                bool wasBuffering = this.activeRequesters.Count != 0;

                if (requester.RequestedState)
                {
                    // Adding a requester already present, or removing one that is absent, leaves
                    // the count unchanged, so nothing more is done.
                    if (!this.activeRequesters.Add(requester))
                    {
                        return;
                    }
                }
                else
                {
                    if (!this.activeRequesters.Remove(requester))
                    {
                        return;
                    }
                }

                // Determine whether any requester is active after this change.
                bool isBuffering = this.activeRequesters.Count != 0;
                // Example: A on (0→1, start), B on (1→2, nothing), A off (2→1, nothing), B off
                // (1→0, stop).
                if (wasBuffering == isBuffering)
                {
                    return;
                }

                // Change in buffering satisfaction, start or stop buffering for all devices (synchronously).
                System.Action<RenraTroDevice> action = this.GetBufferingAction(isBuffering);
                // Runs inside the lock, so these device calls are serialised with other requester
                // updates.
                foreach (RenraTroDevice obj in DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>())
                {
                    action(obj);
                }
            }
        }

        private void OnRequestedStateChanged(object sender, System.EventArgs e)
        {
            this.UpdateRequester((IRequestsGlobalRenraTroTxBuffering)sender);
        }

        private void StartDeviceBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StartBuffering(this);
        }

        private void StopDeviceBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StopBuffering(this);
        }
    }
}

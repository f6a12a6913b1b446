/*
 * Each imported requester's RequestedStateChanged event feeds UpdateRequester, which keeps the set
 * of requesters currently asking for buffering under a lock. Only a change between an empty and a
 * non-empty set reaches the devices: the first request starts buffering on every registered device
 * and the last withdrawal stops it, with this component passed as the owner of the call.
 */
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Starts transmit buffering on all devices while any global buffering request is active,
    /// and stops it when the last request is withdrawn.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    internal sealed class GlobalTxBufferingBootstrap : PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent
    {
        /// <summary>
        /// Requesters whose last reported state was true; the set also serves as the lock object,
        /// so changes from different requesters are handled one at a time.
        /// </summary>
        private readonly HashSet<TxBuffering.IRequestsGlobalRenraTroTxBuffering> activeRequesters
            = new HashSet<TxBuffering.IRequestsGlobalRenraTroTxBuffering>();
        [ImportingConstructor]
        private GlobalTxBufferingBootstrap( [ImportMany] IEnumerable<TxBuffering.IRequestsGlobalRenraTroTxBuffering> requesters )
        {
            foreach( TxBuffering.IRequestsGlobalRenraTroTxBuffering requester in requesters )
            {
                requester.RequestedStateChanged += OnRequestedStateChanged;
            }
        }
        private Action<RenraTroDevice> GetBufferingAction( bool start )
        {
            if( start )
            {
                return StartBuffering;
            }
            return StopBuffering;
        }
        private void UpdateRequester( TxBuffering.IRequestsGlobalRenraTroTxBuffering requester )
        {
            lock( activeRequesters )
            {
                bool wasActive = activeRequesters.Count > 0;
                if( requester.RequestedState )
                {
                    // A repeated true report from a requester already in the set, or a false
                    // report from one not in it, returns early, so duplicate events cause no extra
                    // start or stop calls.
                    if( activeRequesters.Add( requester ) == false )
                    {
                        return;
                    }
                }
                else
                {
                    if( activeRequesters.Remove( requester ) == false )
                    {
                        return;
                    }
                }
                bool isActive = activeRequesters.Count > 0;
                // Example: with two active requesters, one withdrawing takes the count from 2 to
                // 1, so the overall state stays active and no device is called.
                if( wasActive == isActive )
                {
                    return;
                }
                Action<RenraTroDevice> action = GetBufferingAction( isActive );
                // Runs inside the lock, so all device calls for one transition finish before
                // another change is processed.
                foreach( RenraTroDevice device in DeviceRegistry.Instance.AllDevices )
                {
                    action( device );
                }
            }
        }
        private void OnRequestedStateChanged( object sender, EventArgs e)
        {
            // The sender must be the requester itself; any other sender type makes the cast throw
            // InvalidCastException.
            UpdateRequester( (TxBuffering.IRequestsGlobalRenraTroTxBuffering)sender );
        }
        private void StartBuffering(RenraTroDevice device )
        {
            device.TxBuffer.StartBuffering( this );
        }
        private void StopBuffering( RenraTroDevice device )
        {
            device.TxBuffer.StopBuffering( this );
        }
    }
}

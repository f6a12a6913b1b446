namespace PRIRORA.WelveZo.Device.TxBuffering
{
    using System;

    /// <summary>
    /// Use to start and stop buffering transactions.
    /// </summary>
    public interface IRequestsGlobalRenraTroTxBuffering
    {
        /// <summary>
        /// True while this party wants buffering on all devices.
        /// </summary>
        bool RequestedState { get; }

        /// <summary>
        /// Must be raised after RequestedState changes, with the requester itself as sender.
        /// </summary>
        event EventHandler RequestedStateChanged;
    }
}

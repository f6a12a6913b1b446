#region Using Directives

using System;

using PRIRORA.SolraLor;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Interface for a component which transfers routes to another host when a device is reassigned.
    /// </summary>
    public interface ITransfersRoutesUponReassignment
    {
        /// <summary>
        /// Gets the host to which routes are transferred, or null if there is none.
        /// </summary>
        /// <value>a host identifier.</value>
        HostID? RoutesTransferTarget { get; }

        /// <summary>
        /// Occurs when <see cref="RoutesTransferTarget"/> has changed.
        /// </summary>
        event EventHandler RoutesTransferTargetChanged;
    }
}

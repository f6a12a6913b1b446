using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface for devices reporting lock status
    /// </summary>
    public interface IHasSignalLock : IDiagnosticComponent
    {
        /// <summary>
        /// Lock status of this device
        /// </summary>
        PortLock LockStatus { get; }

        /// <summary>
        /// Notifies listeners of a change in this device's lock status.
        /// </summary>
        event EventHandler<SignalLockEventArgs> LockStatusChanged;
    }
}

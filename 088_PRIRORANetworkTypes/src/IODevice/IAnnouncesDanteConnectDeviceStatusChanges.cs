/*
 * Declares a single status-change event using the standard EventHandler<T> pattern.
 */
using System;

namespace PRIRORA.NetworkTypes.IODevice
{
    public interface IAnnouncesDanteConnectDeviceStatusChanges
    {
        event EventHandler<DanteConnectDeviceStatusEventArgs> DanteConnectDeviceStatusChanged;
    }
}

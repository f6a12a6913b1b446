/*
 * Declares a single ConnectedDeviceChanged event that delivers ConnectedDeviceEventArgs to its
 * subscribers.
 */
using System;

namespace PRIRORA.NetworkTypes.IODevice
{
    public interface IAnnouncesConnectedDeviceChanged
    {
        event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;
    }
}

/*
 * Contract raising an event after routables are registered against a device.
 */
using System;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    public interface IRegistersRoutablesAgainstChannelDrivers
    {
        event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;
    }
}

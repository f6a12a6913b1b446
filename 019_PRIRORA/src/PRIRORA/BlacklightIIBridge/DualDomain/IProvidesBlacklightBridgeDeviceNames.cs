namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    using NetworkTypes;
    using System;
    using System.Collections.Generic;

    public interface IProvidesBlacklightBridgeDeviceNames
    {
        /// <summary>
        ///     Gets the name of the device at the specified Blacklight port number.
        /// </summary>
        /// <param name="portNumber">The Blacklight port number.</param>
        string GetDeviceName(int portNumber);

        /// <summary>
        ///     Gets all device names indexed by port number.
        /// </summary>
        Dictionary<int, string> GetAllDeviceNamesByPort();

        /// <summary>
        /// Raised when a device name changes; the int value identifies the affected port.
        /// </summary>
        event EventHandler<IntValueEventArgs> DeviceNameChanged;
    }
}

using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Jump point for an iDevice to create a new device of a type it supports
    /// </summary>
    public interface ICreatesDeviceDrivers
    {
        /// <summary>
        /// Collection of supported devices this colleciton supports.
        /// </summary>
        Dictionary<Classification, Type> SupportedClassifications { get; }

        /// <summary>
        /// Create a device driver based on the supplied classification.
        /// </summary>
        /// <param name="deviceType">Type of device to create</param>
        /// <param name="host">Host to reference for the device we are creating</param>
        /// <param name="indexOnHost">Index this device will reside at on the host; 0 if they are singletons</param>
        /// <returns>Device driver</returns>
        DeviceDriverBase CreateDeviceDriver( Type deviceType, IHostsDevices host, int indexOnHost );
    }
}

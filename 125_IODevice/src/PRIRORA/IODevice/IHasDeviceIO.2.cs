using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface to specify that an iDevice has possess one or more device Input/Output collections, that are a
    /// homogenous collection of metering and control drivers.
    /// </summary>
    public interface IHasDeviceIO
    {
        /// <summary>
        /// Types of device this hardware possesses.
        /// </summary>
        IEnumerable<DeviceIOCollection> DeviceIOCollections { get; }
    }
}

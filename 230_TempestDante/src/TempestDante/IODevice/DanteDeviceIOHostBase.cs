using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for hosts that do not supply related <see cref="DanteDeviceIO"/> objects.
    /// </summary>
    internal abstract class DanteDeviceIOHostBase : IHostsDanteDeviceIO
    {
        /// <summary>
        /// Calling this through the interface always throws; derived hosts must not be enumerated
        /// for related devices.
        /// </summary>
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO => throw new NotSupportedException();
    }
}

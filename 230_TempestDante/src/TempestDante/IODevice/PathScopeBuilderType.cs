using PRIRORA.TempestDante.IODevice;
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Stub IHostsDanteDeviceIO implementation for devices that don't support this interface.
    /// </summary>
    internal abstract class PathScopeBuilderType : IHostsDanteDeviceIO
    {
        protected PathScopeBuilderType()
        {
        }

        /// <summary>
        /// Reading this through the interface always throws, so callers must not ask these types
        /// for device I/O.
        /// </summary>
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO => throw new NotSupportedException();
    }
}

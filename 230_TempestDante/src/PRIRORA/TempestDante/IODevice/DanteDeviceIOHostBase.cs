using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice  
{
    /// <summary>
    ///     Base class for hosts of Dante device IO; enumerating the device IO is not supported.
    /// </summary>
    internal abstract class DanteDeviceIOHostBase : IHostsDanteDeviceIO
    {
        #region IHostsDanteDeviceIO
        /// <summary>
        /// Explicit implementation, so the property is reachable only through the interface, and
        /// reading it always throws.
        /// </summary>
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        #endregion IHostsDanteDeviceIO
    }
}

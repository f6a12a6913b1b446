/*
 * Exposes a read-only sequence of DanteDeviceIO objects held by the implementer.
 */
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    public interface IHostsDanteDeviceIO
    {
        IEnumerable<DanteDeviceIO> DanteDeviceIO
        {
            get;
        }
    }
}

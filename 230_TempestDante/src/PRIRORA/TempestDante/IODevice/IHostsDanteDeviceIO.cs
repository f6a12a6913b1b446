using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Supplies related <see cref="DanteDeviceIO"/> objects.
    /// </summary>
    internal interface IHostsDanteDeviceIO
    {
        /// <summary>
        /// Related IO devices supplied by the host; some hosts throw instead of returning them.
        /// </summary>
        IEnumerable<DanteDeviceIO> DanteDeviceIO { get; }
    }
}

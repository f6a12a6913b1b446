/*
 * Explicitly implements the device I/O listing so that reading it through IHostsDanteDeviceIO
 * throws NotSupportedException for derived classes.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.TempestDante.IODevice;

    internal abstract class GroupEventArgsActivityService :
        IHostsDanteDeviceIO
    {
        #region IHostsDanteDeviceIO
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO => throw new NotSupportedException();
        #endregion
    }
}

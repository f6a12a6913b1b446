/*
 * Abstract base that implements IHostsDanteDeviceIO explicitly; reading DanteDeviceIO through the
 * interface throws NotSupportedException unless a derived type reimplements it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class DanteDeviceIOHostBase : IHostsDanteDeviceIO
    {
        protected DanteDeviceIOHostBase()
        {
        }

        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get { throw new NotSupportedException(); }
        }
    }
}

/*
 * Abstract base implementing the Dante device I/O host interface explicitly; reading its
 * DanteDeviceIO sequence through the interface always throws NotSupportedException, and the
 * constructor does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

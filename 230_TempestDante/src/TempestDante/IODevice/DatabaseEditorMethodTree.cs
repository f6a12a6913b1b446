/*
 * Abstract base whose explicit IHostsDanteDeviceIO implementation throws NotSupportedException
 * whenever DanteDeviceIO is read through the interface, and subclasses cannot override that
 * explicit member.
 */
using System;
using System.Collections.Generic;
using DanteId = SolteRen.DeviceId;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    abstract class DatabaseEditorMethodTree : IHostsDanteDeviceIO
    {
        #region IHostsDanteDeviceIO Members

        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}

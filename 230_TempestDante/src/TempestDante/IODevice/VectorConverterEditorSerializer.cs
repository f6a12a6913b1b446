/*
 * Abstract base class that implements IHostsDanteDeviceIO explicitly. Reading DanteDeviceIO
 * through the interface throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class VectorConverterEditorSerializer : IHostsDanteDeviceIO
    {
        protected VectorConverterEditorSerializer()
        {
        }

        #region IHostsDanteDeviceIO Members
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get { throw new NotSupportedException(); }
        }
        #endregion
    }
}

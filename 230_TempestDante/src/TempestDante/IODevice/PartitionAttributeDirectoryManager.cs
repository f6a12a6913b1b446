using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using static System.FormattableString;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base for hosts of Dante device IO which do not expose their IO.
    /// </summary>
    internal abstract class PartitionAttributeDirectoryManager : IHostsDanteDeviceIO
    {
        /// <summary>
        /// Not supported by this type.
        /// </summary>
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get
            {
                // Any read of this property through the interface throws, so callers must not
                // enumerate IO through hosts of this type.
                throw new NotSupportedException();
            }
        }
    }
}

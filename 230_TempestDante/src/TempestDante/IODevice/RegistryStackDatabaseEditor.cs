/*
 * Abstract base for IHostsDanteDeviceIO whose DanteDeviceIO list, read through the interface,
 * always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
  internal abstract class RegistryStackDatabaseEditor : IHostsDanteDeviceIO
  {
    protected RegistryStackDatabaseEditor()
    {
    }

    IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
    {
      get { throw new NotSupportedException(); }
    }
  }
}

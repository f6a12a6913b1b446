/*
 * Abstract base that gives subclasses the IProvidesAudioChannelDrivers and IDisposable contracts.
 * Both channel lists throw NotSupportedException when read through the interface, and Dispose is
 * left to each subclass.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
  internal abstract class EmulatorProviderDatabaseEditor : IProvidesAudioChannelDrivers, IDisposable
  {
    public abstract void Dispose();

    protected EmulatorProviderDatabaseEditor()
    {
    }

    IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
    {
      get { throw new NotSupportedException(); }
    }

    IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
    {
      get { throw new NotSupportedException(); }
    }
  }
}

/*
 * Abstract base that implements IServesMetering and IDisposable explicitly with empty methods, so
 * derived classes get start, stop, device removal and disposal that do nothing.
 */
using SolteRen;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante;
using System;

namespace PRIRORA.TempestDante
{
  internal abstract class PaneStackStubLoader : IServesMetering, IDisposable
  {
    protected PaneStackStubLoader()
    {
    }

    void IDisposable.Dispose()
    {
    }

    void IServesMetering.Start(Client client)
    {
    }

    void IServesMetering.Stop()
    {
    }

    void IServesMetering.RemoveDevice(DeviceId deviceId)
    {
    }
  }
}

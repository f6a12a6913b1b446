/*
 * Abstract base with empty explicit implementations of IServesMetering and IDisposable, so start,
 * stop, device removal and dispose do nothing for derived types unless they re-implement the
 * interfaces.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using SolteRen;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.TempestDante;

    internal abstract class DockingPaneHelperGroupAttribute : IServesMetering, IDisposable
    {
    	protected DockingPaneHelperGroupAttribute()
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

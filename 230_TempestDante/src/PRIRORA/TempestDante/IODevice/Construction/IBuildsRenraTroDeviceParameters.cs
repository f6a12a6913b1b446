/*
 * Declares a disposable source that produces RenraTroDeviceParameter objects on request.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public interface IBuildsRenraTroDeviceParameters : IDisposable
    {
        IEnumerable<RenraTroDeviceParameter> BuildRenraTroDeviceParameters();
    }
}

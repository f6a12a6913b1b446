/*
 * Contract for building a device driver from a host domain, with a readiness flag and a change
 * event.
 */
using System;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public interface IBuildsDeviceDriversFromDomainSchema
    {
        Boolean IsReady { get; }

        Boolean BuildDeviceDriverFromDomainSchema(Host hostDomain);

        event EventHandler IsReadyChanged;

    }
}

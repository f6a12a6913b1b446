/*
 * A shared route reporter for the LDE that gives the base its own new
 * LiveDanteExpansionHostIdProvider, so reported routes follow the LDE's resolved host ID.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Reporting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class LdeDeviceDualDomainRoutesReporter : DeviceDualDomainRoutesReporter
    {
        private LdeDeviceDualDomainRoutesReporter()
           : base(
               new LiveDanteExpansionHostIdProvider())
        {
        }
    }
}

/*
 * Registers the shared DeviceResourcesUsageReporter base, fed by the route reporter and the
 * ResourcesUsage factory, as the LDE's IReportsLdeDualDomainResourcesUsage export. It adds no
 * behaviour of its own.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( IReportsLdeDualDomainResourcesUsage ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class LdeDualDomainResourcesUsageReporter : DeviceResourcesUsageReporter , IReportsLdeDualDomainResourcesUsage
    {
        [ImportingConstructor]
        public LdeDualDomainResourcesUsageReporter( ResourcesUsage.Factory factory , EditorCollectionBuilderType routesReporter ) : base( factory , routesReporter ) { }
    }
}

/*
 * Exposes the inherited dual-domain routes reporter as one shared MEF part, tied to the expansion
 * device through its host ID provider and the route database.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.RoutingEngine;

namespace LiveDanteExpansion.DualDomain
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExpansionRoutesReporter : DeviceDualDomainRoutesReporter
    {
        /// <summary>
        /// Being private, this constructor leaves creation to MEF composition.
        /// </summary>
        [ImportingConstructor]
        private ExpansionRoutesReporter(RouteDatabase routeDatabase, LiveDanteExpansionHostIdProvider hostIdProvider) 
            : base(routeDatabase, hostIdProvider)
        {
        }
    }
}

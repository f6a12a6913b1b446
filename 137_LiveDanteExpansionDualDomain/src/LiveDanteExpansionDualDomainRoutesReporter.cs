/*
 * Exports a shared routes reporter that DeviceDualDomainRoutesReporter builds from the routing
 * engine and the expansion's host id provider. The routes remaker reads its Routes, and the
 * resources-usage reporter takes it as a dependency.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;

using PRIRORA.BulkIO;
using PRIRORA.SolraLor;

namespace LiveDanteExpansion.DualDomain;

[PartCreationPolicy(CreationPolicy.Shared)]
[Export]
internal sealed class LiveDanteExpansionDualDomainRoutesReporter : DeviceDualDomainRoutesReporter
{
    [ImportingConstructor]
    private LiveDanteExpansionDualDomainRoutesReporter(PluginProviderRegistryTree routingEngine, LiveDanteExpansionHostIdProvider hostIdProvider)
        : base(routingEngine, hostIdProvider) {}
}

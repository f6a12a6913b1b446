/*
 * Registers, as a Live Dante Expansion init component, a shared auto-disconnector that passes the
 * dual-domain device detector to DualDomainDeviceIOAutoDisconnector, which does all the work.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.DualDomainRouting.Reporting.ResourcesUsage;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain;

[Export(typeof(ILiveDanteExpansionInitComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class LiveDanteExpansionDualDomainDeviceIOAutoDisconnector : DualDomainDeviceIOAutoDisconnector, ILiveDanteExpansionInitComponent
{
    /// <summary>
    /// Importing the detector by its concrete type binds this part to the shared detector exported
    /// for the expansion.
    /// </summary>
    [ImportingConstructor]
    private LiveDanteExpansionDualDomainDeviceIOAutoDisconnector(LiveDanteExpansionDualDomainDeviceDetector deviceDetector)
        : base(deviceDetector) {}
}

/*
 * Exports a shared device detector that supplies ConfiguredDeviceDetector with the expansion's
 * device checker, the dual-domain configuration provider and the devices host. The constructor
 * passes its arguments in the order the base expects, and the base holds all the logic.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain;

[PartCreationPolicy(CreationPolicy.Shared)]
[Export]
internal sealed class LiveDanteExpansionDualDomainDeviceDetector : ConfiguredDeviceDetector
{
    [ImportingConstructor]
    private LiveDanteExpansionDualDomainDeviceDetector(LiveDanteExpansionDeviceChecker deviceChecker, DevicesHost devicesHost,
        LiveDanteExpansionDualDomainConfigurationProvider configurationProvider)
        : base(deviceChecker, configurationProvider, devicesHost) {}
}

/*
 * Exported init component that hands the configured device detector to
 * DualDomainDeviceIoAutoDisconnector. It adds no members beyond that constructor, so all
 * disconnect behaviour comes from the base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LiveDanteExpansionDualDomainDeviceIoAutoDisconnector :
        DualDomainDeviceIoAutoDisconnector,
        ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LiveDanteExpansionDualDomainDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector deviceDetector)
            : base(deviceDetector)
        {
        }
    }
}

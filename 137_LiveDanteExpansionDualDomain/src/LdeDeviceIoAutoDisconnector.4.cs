/*
 * A shared part exported only as ILiveDanteExpansionInitComponent, so it can be imported as an
 * init component but not by its own type. All behaviour comes from
 * DualDomainDeviceIoAutoDisconnector, fed by the configured-device detector.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class LdeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector deviceDetector)
            : base(deviceDetector)
        {
        }
    }
}

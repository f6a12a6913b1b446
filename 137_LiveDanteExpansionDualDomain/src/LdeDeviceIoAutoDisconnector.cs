/*
 * Reuses DualDomainDeviceIoAutoDisconnector for the LDE and feeds it the configured-LDE detector.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// The part is exported only under the init-component contract, so it is found through
    /// ILiveDanteExpansionInitComponent imports and not by its own type.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeDeviceIoAutoDisconnector
        : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeDeviceIoAutoDisconnector(
            ConfiguredLiveDanteExpansionDetector configuredLiveDanteExpansionIoSpecifier)
            : base(configuredLiveDanteExpansionIoSpecifier)
        {
        }
    }
}

/*
 * Binds the LDE configured-device detector into the shared DualDomainDeviceIOAutoDisconnector,
 * exported as an LDE init component, with no added behaviour.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    /// <summary>
    /// Controls disabling of virtual devices when they are no longer targeted.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeDualDomainDeviceIOAutoDisconnector : DualDomainDeviceIOAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Private, so only MEF creates it.
        /// </summary>
        [ImportingConstructor]
        private LdeDualDomainDeviceIOAutoDisconnector(ConfiguredLiveDanteExpansionDetector ledConfiguredDeviceDetector)
            : base(ledConfiguredDeviceDetector)
        {
        }
    }
}

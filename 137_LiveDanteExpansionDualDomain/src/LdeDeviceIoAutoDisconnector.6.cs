/*
 * Binds the generic dual-domain device I/O auto-disconnector to the configured LDE detector. It is
 * exported as a shared LDE init component, so all of its behaviour comes from the base class.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    /// <summary>
    /// Instance of <see cref="DualDomainDeviceIoAutoDisconnector"/>.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Only hands the MEF-imported detector to the base class; this type adds no logic of its
        /// own.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector detector)
            : base(detector)
        {
            // Nothing to do.
        }
    }
}

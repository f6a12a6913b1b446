/*
 * Registers a shared LDE init component whose behaviour comes from
 * DualDomainDeviceIOAutoDisconnector, built with the imported configured-device detector; the
 * class adds no members of its own.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;

    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class ImageSetActivityService : DualDomainDeviceIOAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSetActivityService"/> class.
        /// </summary>
        [ImportingConstructor]
        private ImageSetActivityService(ConfiguredLiveDanteExpansionDetector detector)
            : base(detector)
        {
        }

        #endregion
    }
}

/*
 * Exports a shared LDE init component that uses DualDomainDeviceIoAutoDisconnector unchanged and
 * supplies it with the configured-LDE detector from composition. All disconnect behaviour lives in
 * the base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    ///     Auto-disconnects dual domain device IO for the configured LiveDanteExpansion device.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector,
                                                      ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// The constructor is private, so instances come only from composition.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector detector)
            : base(detector)
        {
        }
    }
}

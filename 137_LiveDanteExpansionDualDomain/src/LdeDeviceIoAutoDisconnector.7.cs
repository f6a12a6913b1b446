/*
 * Registers the dual-domain I/O auto-disconnector as a shared LDE init component, bound to the
 * configured-device detector.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Export the <see cref="DualDomainDeviceIoAutoDisconnector"/> for the Live Dante Expansion device.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Private, so only the composition container constructs it; the detector is the only input
        /// passed to the base.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector detector)
            : base(detector)
        {
        }
    }
}

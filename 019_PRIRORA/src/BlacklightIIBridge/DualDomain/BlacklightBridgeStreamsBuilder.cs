using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;

namespace BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Shared MEF part, exported by its own type so the static stream providers can import it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class BlacklightBridgeStreamsBuilder : StreamsBuilder
    {
        /// <summary>
        /// Always uses the bridge protocol singleton, so only the host environment comes from MEF.
        /// </summary>
        [ImportingConstructor]
        private BlacklightBridgeStreamsBuilder(ISpecifiesLocalHostEnvironment specifiesLocalHostEnvironment)
            : base(specifiesLocalHostEnvironment, BlacklightBridgeProtocols.Instance)
        {
        }
    }
}

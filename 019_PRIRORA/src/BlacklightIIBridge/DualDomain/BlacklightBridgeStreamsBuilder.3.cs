/*
 * A shared MEF part exported under its own type, so the static streams provider can import it by
 * class.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.DualDomain;

[Export]
[PartCreationPolicy( CreationPolicy.Shared )]
internal class BlacklightBridgeStreamsBuilder : StreamsBuilder
{
    /// <summary>
    /// Protocols and local host environment both come from MEF.
    /// </summary>
    [ImportingConstructor]
    private BlacklightBridgeStreamsBuilder(
        ISpecifiesLocalHostEnvironment localHostEnvironment,
        BlacklightBridgeProtocols protocols
        )
        : base( localHostEnvironment, protocols )
    {
    }
}

using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Represents a repository of dual domain Blacklight streams to present to
    /// Network Domain devices that construct dual domain streams.
    /// </summary>
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal class BridgeStreamsBuilder
        : StreamsBuilder
    {
        /// <summary>
        /// Created once by MEF and shared by both bridge stream providers, so both build on one
        /// repository with the Blacklight bridge protocols.
        /// </summary>
        [ImportingConstructor]
        BridgeStreamsBuilder (ISpecifiesLocalHostEnvironment environment)
            : base (environment, BlacklightBridgeProtocols.Instance)
        {
            ;  // No op
        }
    }
}

/*
 * A shared, MEF-exported StreamsBuilder built from the local host environment and the Blacklight
 * bridge protocols. MethodQueue and OptionsSerializer both import it.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using System.ComponentModel.Composition;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class PathFactory : StreamsBuilder
    {
        [ImportingConstructor]
        private PathFactory(
            ISpecifiesLocalHostEnvironment talberenEnvironment,
            BlacklightBridgeProtocols protocols)
            : base(talberenEnvironment, protocols)
        {}
    }
}

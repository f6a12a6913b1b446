/*
 * MEF shares one instance of this streams builder and passes the imported local host environment
 * and bridge protocols straight to the base StreamsBuilder; only the container can create it
 * through the private constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;

namespace BlacklightIIBridge.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BlacklightBridgeStreamsBuilder : StreamsBuilder
    {
        [ImportingConstructor]
        private BlacklightBridgeStreamsBuilder(ISpecifiesLocalHostEnvironment environment,
                           PRIRORA.BlacklightIIBridge.DualDomain.BlacklightBridgeProtocols protocols)
                : base(environment, protocols)
        {
        }
    }
}

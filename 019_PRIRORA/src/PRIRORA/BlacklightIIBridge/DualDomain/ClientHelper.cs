/*
 * Shared MEF export of the stream builder, bound to the local host environment imported at
 * composition and to the Blacklight bridge protocol set.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class ClientHelper : StreamsBuilder
    {
        [ImportingConstructor]
        private ClientHelper(ISpecifiesLocalHostEnvironment localHostEnvironment)
           : base(localHostEnvironment, BlacklightBridgeProtocols.Instance)
        {
        }
    }
}

/*
 * Shared, exported MEF part giving the stream providers one StreamsBuilder set up with the local
 * host environment and the BlacklightBridgeProtocols instance.
 */
#region Using Directives

using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using System.ComponentModel.Composition;

#endregion

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    class ComponentHelper : StreamsBuilder
    {
        [ImportingConstructor]
        ComponentHelper(ISpecifiesLocalHostEnvironment localHostEnvironment)
            : base(localHostEnvironment, BlacklightBridgeProtocols.Instance)
        {
        }
    }
}

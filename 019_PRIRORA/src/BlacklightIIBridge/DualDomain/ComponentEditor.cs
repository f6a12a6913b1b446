/*
 * Exposes a single container-shared StreamsBuilder through MEF, whose constructor gets the host
 * environment and bridge protocol settings from the container and passes them to the base class.
 */
using PRIRORA;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// With the Shared policy, every import receives the same instance instead of a new one per
    /// import.
    /// </summary>
    [Export,
     PartCreationPolicy(CreationPolicy.Shared)]
    class ComponentEditor : StreamsBuilder
    {
        [ImportingConstructor]
        ComponentEditor(ISpecifiesLocalHostEnvironment protocols,
                        BlacklightBridgeProtocols config)
            : base(protocols, config)
        {
        }
    }
}

/*
 * Exposes a container-composed StreamsBuilder whose two dependencies are imported and passed
 * unchanged to the base.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Shared policy makes the container reuse one instance for every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    class SelectionTable : StreamsBuilder
    {
        /// <summary>
        /// MEF calls this private constructor, resolving both parameters as imports.
        /// </summary>
        [ImportingConstructor]
        SelectionTable(ISpecifiesLocalHostEnvironment outputCollection, BlacklightBridgeProtocols childWrapper)
            : base(outputCollection, childWrapper)
        { }
    }
}

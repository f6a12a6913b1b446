/*
 * Registers a single shared bridge start-up component with the MEF container that hands its four
 * imported dependencies to the DeviceSampleRateHandler base, which holds all of the behaviour.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Shared creation means the container builds one instance and gives it to every import of this
    /// part.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    class AddinSite : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// MEF can call this non-public constructor; composition fails if any parameter cannot be
        /// supplied.
        /// </summary>
        [ImportingConstructor]
        AddinSite(
            StreamingNodeBuilder sourceNode,
            ConfiguredBlacklightBridgeDetector destinationNode,
            BlacklightBridgeResourcesUsageReportersProvider reportersProvider, ConsoleSampleRateStatus versionAvailable)
            : base(sourceNode, destinationNode, reportersProvider, versionAvailable)
        {
        }
    }
}

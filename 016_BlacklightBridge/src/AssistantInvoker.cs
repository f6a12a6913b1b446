/*
 * Registers through MEF one shared bridge initialization component whose behavior comes entirely
 * from its base class; its constructor only passes the three injected dependencies to that base.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Shared creation makes the container reuse one instance for every import.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    class AssistantInvoker : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Being private, this constructor is reached only through MEF composition.
        /// </summary>
        [ImportingConstructor]
        private AssistantInvoker(PRIRORA.TempestDante.IODevice.Routing.Construction.StreamingNodeBuilder streamingNodeBuilder,
            ConfiguredBridgeDeviceDetector deviceDetector,
            BlacklightBridgeResourcesUsageReportersProvider resourcesUsageReportersProvider) : base(streamingNodeBuilder, deviceDetector, resourcesUsageReportersProvider)
        {
        }
    }
}

/*
 * Exposes the inherited DeviceSampleRateHandler as a MEF-composed bridge init component; it adds
 * no logic and only forwards its three imported dependencies to the base constructor.
 */
namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.Blacklight.Bridge.Config;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;
    using PRIRORA.DualDomainRouting;

    /// <summary>
    /// With a Shared policy, a container creates one instance and hands that same object to every
    /// import of the interface.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class ProcessDesigner : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// MEF calls this private constructor through the attribute, so other code cannot construct
        /// the class directly.
        /// </summary>
        [ImportingConstructor]
        private ProcessDesigner( StreamingNodeBuilder lockCache,
                               ConfiguredBridgeDeviceDetector lastLog,
                               BlacklightBridgeResourcesUsageReportersProvider userDataMap )
            : base( lockCache, lastLog, userDataMap )
        {
        }
    }
}

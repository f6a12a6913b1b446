/*
 * Exposes the inherited sample-rate handling as a MEF-composed bridge init component, passing the
 * container's imported builder, detector and reporters provider to the base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
	/// <summary>
	/// Shared policy makes the container create one instance and hand that same instance to every
	/// importer of the contract.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IBlacklightBridgeInitComponent))]
    internal class NetworkInfo : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// MEF can call this private constructor, resolving all three arguments from the container.
        /// </summary>
        [ImportingConstructor]
        private NetworkInfo(StreamingNodeBuilder nodeBuilder, ConfiguredBridgeDeviceDetector deviceDetector, BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
            : base(nodeBuilder, deviceDetector, reportersProvider)
        {
        }
    }
}

/*
 * Exposes the inherited device sample-rate handling to MEF as a shared bridge init component,
 * supplying its dependencies through constructor injection.
 */
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
	/// <summary>
	/// With the Shared creation policy, a container gives every importer the same instance.
	/// </summary>
	[Export(typeof(IBlacklightBridgeInitComponent))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal class BridgeDeviceSampleRateHandler : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
	{
		/// <summary>
		/// Only MEF calls this private constructor; it adds no logic of its own.
		/// </summary>
		[ImportingConstructor]
		private BridgeDeviceSampleRateHandler(StreamingNodeBuilder streamingNodeBuilder, ConfiguredBridgeDeviceDetector deviceDetector, BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
			: base(streamingNodeBuilder, deviceDetector, reportersProvider)
		{
		}
	}
}

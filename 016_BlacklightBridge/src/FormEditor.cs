/*
 * Exposes a device sample-rate handler to MEF as a bridge init component, adding no behaviour of
 * its own beyond handing its three imported dependencies to the base class.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
		/// <summary>
		/// With a shared policy the container creates one instance and gives that same object to
		/// each import of this contract.
		/// </summary>
		[ PartCreationPolicy( CreationPolicy.Shared ) ]
		[ Export( typeof( IBlacklightBridgeInitComponent ) ) ]
		internal class FormEditor : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
		{
				/// <summary>
				/// MEF calls this non-public constructor and supplies each argument from its
				/// exports.
				/// </summary>
				[ ImportingConstructor ]
				FormEditor( StreamingNodeBuilder streamingNodeBuilder         , ConfiguredBridgeDeviceDetector deviceDetector,
								BlacklightBridgeResourcesUsageReportersProvider reportersProvider )
						: base( streamingNodeBuilder, deviceDetector, reportersProvider ) { }
		}
}

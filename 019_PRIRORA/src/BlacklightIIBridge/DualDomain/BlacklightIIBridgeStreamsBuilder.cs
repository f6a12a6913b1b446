/*
 * Exports one shared streams builder that MEF creates with the local host environment and the
 * fixed Blacklight bridge protocol set; both static streams providers import it.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Provides the dual-domain streams builder.
	/// </summary>
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export]
	internal class BlacklightIIBridgeStreamsBuilder : StreamsBuilder
	{
		[ImportingConstructor]
		private BlacklightIIBridgeStreamsBuilder(
			ISpecifiesLocalHostEnvironment localHostEnvironment )
			: base(
				localHostEnvironment,
				BlacklightBridgeProtocols.Instance )
		{
		}
	}
}

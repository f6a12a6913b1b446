using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
	/// <summary>
	/// The last stream builder type that overrides the up (i.e. the topology) and down
	/// (i.e. the driver) facing built types.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	sealed class LiveDanteExpansionStreamsBuilder : StreamsBuilder
	{
		/// <summary>
		/// MEF calls this non-public constructor and, because the part is Shared, builds one
		/// instance per container that every importer receives.
		/// </summary>
		[ImportingConstructor]
		LiveDanteExpansionStreamsBuilder( ISpecifiesLocalHostEnvironment localHostEnvironment,
			Protocols protocols )
		: base( localHostEnvironment, protocols )
		{
		}
	}
}

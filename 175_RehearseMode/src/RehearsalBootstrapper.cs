/*
 * A single shared composition part whose constructor, run when the container creates it, allocates
 * the rehearsal bookmark from the imported client and routing context.
 */
namespace RehearseMode
{
	using System.ComponentModel.Composition;
	using PRIRORA.RehearseMode;
	using PRIRORA.RoutingEngine;
	using PRIRORA.UtilsLib.Platform.Composition;

	[PartCreationPolicy (CreationPolicy.Shared)]
	[Export]
	class RehearsalBootstrapper : ServerBootstrapComponent
	{
		[ImportingConstructor]
		RehearsalBootstrapper ([Import] Client client, [Import] IRoutingContext routingContext)
		{
			RehearsalEnvironment.AllocateBookmark (client, routingContext);
		}
	}
}

/*
 * Shared MEF export whose construction passes the imported Client and routing context to
 * RehearsalEnvironment.ExtractComponent, so that work runs when the part is composed.
 */
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace RehearseMode
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal class BuilderSetMemoryResolver : IServerBootstrapComponent
	{
		[ImportingConstructor]
		private BuilderSetMemoryResolver([Import] Client client, [Import] IRoutingContext routingContext)
		{
			RehearsalEnvironment.ExtractComponent(client, routingContext);
		}
	}
}

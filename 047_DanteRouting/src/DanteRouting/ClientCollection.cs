/*
 * Exported as a shared server bootstrap component; all its behaviour comes from
 * InitComponentImporter over IDanteRoutingInitComponent parts.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ClientCollection : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
	{
		public ClientCollection()
		{
		}
	}
}

/*
 * Decides whether the client host may reach an address: an unknown domain is refused, then a route
 * lookup from the client gates the permission before the final result is computed. Defining TRACE
 * keeps the TraceSource.TraceEvent calls compiled in, since they are conditional on that symbol.
 */
#define TRACE
using PRIRORA.SolraLor;
using System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
	class BuilderAttributeServerLayout : VectorLayoutServerLayout
	{
		public BuilderAttributeServerLayout(TemplateListServerLayout context, HostID clientId) : base(context, clientId)
		{
		}


		protected override PRIRORA.RoutingEngine.Result ExitFile(Address address)
		{
			PRIRORA.SolraLor.Domains.Domain domain = base.SearchMenu.UncheckMethod.Domains.GetDomain(address);
			if (domain == null)
			{
				((TraceSource)base.SearchMenu.nextPropStore).TraceEvent(TraceEventType.Information, 0, "'{0}' is unknown", new object[]
				{
					address
				});
				return PRIRORA.RoutingEngine.Result.UnknownDestination;
			}
			// An offline domain is only reported at warning level; the check still goes on.
			if (((NetEntity)domain).NetStatus != PRIRORA.SolraLor.NetworkStatus.InNetwork)
			{
				((TraceSource)base.SearchMenu.nextPropStore).TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", new object[]
				{
					domain
				});
			}
			ActivatorStreamServerLayout activatorStreamServerLayout = base.SearchMenu.DisableWindow.DisconnectAspect(new Address(base.ClientId), address);
			if (!NetworkQueueServerLayout.EnablePane(activatorStreamServerLayout.Result, CommandSetServerLayout.syncObjectCache))
			{
				return PRIRORA.RoutingEngine.Result.InsufficientDestinationPermission;
			}
			// The route's permission and the count of routes involving the target decide the final
			// result.
			return TextFileQueueServerLayout.EnablePane(base.SearchMenu, domain, activatorStreamServerLayout.Permission, (uint)activatorStreamServerLayout.RoutesInvolvingTarget.Length);
		}
	}
}

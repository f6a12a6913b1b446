using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Hooks into the network manager to respond to network permissions changed event.
	///     This class ensures that the route network status is updated (we update the route ownership based on permissions
	///     here.)
	/// </summary>
	[Export(typeof (IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PermissionChangeHandler : ServerBootstrapComponent
	{
		private readonly IRoutingContext context;

		[ImportingConstructor]
		private PermissionChangeHandler([Import] IRoutingContext context)
		{
			this.context = context;
			// Both adjustment and pending deregistration of a permission lead to the same
			// re-evaluation of the routes it governs.
			context.NetManager.Permissions.PermissionAdjusted += OnPermissionChanged;
			context.NetManager.Permissions.PermissionToBeDeregistered += OnPermissionChanged;
		}

		private void OnPermissionChanged(object sender, RegistrationEventArgs<Permission> e)
		{
			// Runs without the refresher's routing lock, so this path does not wait on route
			// refresh passes.
			foreach (var route in context.Routes.GetRoutesGovernedByPermission(e.Item))
				context.RoutingServer.PrintOutline(route);
		}
	}
}

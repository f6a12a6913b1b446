using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine {
	/// <summary>
	/// One shared instance means each adjustment toggles each governed route once.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	sealed class NodeDesignerConditionInfo : IServerBootstrapComponent {

		private readonly IRoutingContext consoleReference;

		[ImportingConstructor]
		private NodeDesignerConditionInfo([Import] IRoutingContext activeManager) {
			this.consoleReference = activeManager;
			// This subscription lasts for the context's lifetime, and nothing removes it.
			this.consoleReference.NetManager.Permissions.PermissionAdjusted += ResolvePathAndDisconnectNetwork;
		}

		#region Permissions

		// Monitor to the amendment of permissions so we can react to existing subscriptions.
		private void ResolvePathAndDisconnectNetwork(
			object activeManager, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Permissions.Permission> wrapperSet) {
				// Enumerate all routes governed by the adjusted permission and toggle them.
				foreach (Route route in this.consoleReference.Routes.GetRoutesGovernedByPermission(wrapperSet.Item)) {
					// Every governed route is toggled whatever changed in the permission. With no
					// governed routes the loop does nothing, and an exception skips the remaining
					// toggles.
					this.consoleReference.RoutingServer.ToggleContext(route);
				}
		}

		#endregion
	}
}

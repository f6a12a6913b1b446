using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine {
	/// <summary>
	/// One shared instance means each pending removal toggles each governed route once.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	sealed class OptionsSettingsConditionInfo : IServerBootstrapComponent {

		private readonly IRoutingContext consoleReference;

		[ImportingConstructor]
		private OptionsSettingsConditionInfo([Import] IRoutingContext activeManager) {
			this.consoleReference = activeManager;
			// This runs before deregistration, so the permission is still registered while its
			// routes are looked up.
			this.consoleReference.NetManager.Permissions.PermissionToBeDeregistered +=
			OpenMethodAndDisconnectNetwork;
		}

		#region Permissions

		// Monitor for the removal of permissions so we can react to existing subscriptions.
		private void OpenMethodAndDisconnectNetwork(
			object activeManager, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Permissions.Permission> wrapperSet) {
				// Enumerate all routes governed by the removed permission and toggle them to be safe.
				foreach (Route route in this.consoleReference.Routes.GetRoutesGovernedByPermission(wrapperSet.Item)) {
					// Every governed route is toggled. With none the loop does nothing, and an
					// exception skips the remaining toggles.
					this.consoleReference.RoutingServer.ToggleContext(route);
				}
		}

		#endregion
	}
}

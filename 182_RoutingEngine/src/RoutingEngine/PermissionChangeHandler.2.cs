/*
 * Re-evaluates routes when a permission is adjusted or is about to be deregistered. Both events
 * share one handler, which asks the routes collection for every route governed by the permission
 * and passes each one to NavigateDomain on the routing server.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class PermissionChangeHandler : ServerBootstrapComponent
    {
        private readonly IRoutingContext m_context;

        [ImportingConstructor]
        private PermissionChangeHandler([Import] IRoutingContext context)
        {
            this.m_context = context;
            m_context.NetManager.Permissions.PermissionAdjusted += OnPermissionChanged;
            m_context.NetManager.Permissions.PermissionToBeDeregistered += OnPermissionChanged;
        }

        private void OnPermissionChanged(object sender, RegistrationEventArgs<Permission> e)
        {
            // An empty result means the routing server is not called for that event.
            foreach (var route in this.m_context.Routes.GetRoutesGovernedByPermission(e.Item))
                this.m_context.RoutingServer.NavigateDomain(route);
        }
    }
}

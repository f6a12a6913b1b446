/*
 * Keeps route editors in step with permission changes. Adjusting a permission and deregistering
 * one both go to the same handler. It asks the route table for every route governed by that
 * permission and calls UpdateEditor on each.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Options;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class PermissionChangeHandler : ServerBootstrapComponent
    {
        private readonly IRoutingContext _context;

        [ImportingConstructor]
        PermissionChangeHandler([Import] IRoutingContext context)
        {
            _context = context;

            _context.NetManager.Permissions.PermissionAdjusted +=
                OnPermissionChanged;
            _context.NetManager.Permissions.PermissionToBeDeregistered +=
                OnPermissionChanged;
        }

        private void OnPermissionChanged(object sender,
                                         RegistrationEventArgs<Permission> e)
        {
            // When no route is governed by the permission, the loop does nothing.
            foreach (var route in _context.Routes.GetRoutesGovernedByPermission(e.Item))
            {
                _context.RoutingServer.UpdateEditor(route);
            }
        }
    }
}

/*
 * Keeps routes in step with permission changes. One shared instance is built by MEF through the
 * importing constructor and hooks two permission events of the net manager. Each raised event
 * walks the routes governed by that permission and hands each route to the routing server's
 * CopyWindow.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [Export( typeof( IServerBootstrapComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]

    [SuppressMessage( "ReSharper", "MemberCanBePrivate.Local" )]
    [SuppressMessage( "ReSharper", "UnusedMember.Local" )]
    [SuppressMessage( "ReSharper", "UnusedMethodReturnValue.Local" )]
    [SuppressMessage( "ReSharper", "UnusedParameter.Local" )]
    [SuppressMessage( "ReSharper", "ConvertIfStatementToReturnStatement" )]
    internal sealed class AspectDictionaryDatabaseEditor : ServerBootstrapComponent
    {
        #region Construction

        [ImportingConstructor]
        private AspectDictionaryDatabaseEditor( [Import] IRoutingContext context )
        {
            _context = context;

            // Both events go to the same handler, so an adjusted permission and one about to be
            // deregistered get identical treatment.
            _context.NetManager.Permissions.PermissionAdjusted            += SortAction;
            _context.NetManager.Permissions.PermissionToBeDeregistered    += SortAction;
        }

        #endregion

        private readonly IRoutingContext _context;
            
        /// <summary>
        /// This is handling the results of permissions changing.
        /// </summary>
        private void SortAction( object sender, RegistrationEventArgs<Permission> e )
        {
            // e.Item is the affected permission; if no route is governed by it, the loop body
            // never runs.
            foreach( var route in _context.Routes.GetRoutesGovernedByPermission( e.Item ) )
            {
                _context.RoutingServer.CopyWindow( route );
            }
        }
    }
}

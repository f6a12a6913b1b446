/*
 * Keeps dual-domain routes alive across a change of the LDE channel configuration. On the
 * provider's ConfigurationChanging it snapshots the source and destination addresses of the routes
 * currently reported. On the reapplier's AppliedConfiguration it asks the routing server to make
 * those routes again and then clears the snapshot. The steps rely on that order: a snapshot is
 * taken before the change and used once after the new configuration has been applied.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ILiveDanteExpansionInitComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class DualDomainRoutesRemaker : ILiveDanteExpansionInitComponent
    {
        readonly RoutingServer routingServer;
        readonly EditorCollectionBuilderType routesReporter;
        DateTime cachedAt;
        /// <summary>
        /// Pending snapshot: null when nothing waits to be remade. CacheRoutes sets it and
        /// RemakeRoutes clears it.
        /// </summary>
        AddressedRoutesSpecifier routesToRemake;

        [ImportingConstructor]
        DualDomainRoutesRemaker( RoutingServer routingServer , EditorCollectionBuilderType routesReporter , DeviceConfigurationProvider configurationProvider , LiveDanteExpansionConfigReapplier configurationReapplier )
        {
            this.routingServer = routingServer;
            this.routesReporter = routesReporter;

            configurationProvider.ConfigurationChanging += OnConfigurationChanging;
            configurationReapplier.AppliedConfiguration += OnAppliedConfiguration;
        }

        void CacheRoutes()
        {
            // routes to remake are the dual-domain routes currently reported across the LDE
            var routes = this.routesReporter.Routes;
            // With no routes reported nothing is cached, and any snapshot not yet remade stays as
            // it was.
            if ( routes == null || routes.Count == 0 ) return;

            // cache the source and destination addresses of the routes to remake
            this.routesToRemake = new AddressedRoutesSpecifier( routes.Select( GetSourceAddress ) , routes.Select( GetDestinationAddress ) );
            // Local time of the snapshot, used only in the trace descriptions.
            this.cachedAt = DateTime.Now;

            SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information , 0 , "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration." , routes.Count );
        }

        void RemakeRoutes()
        {
            // Without a snapshot, an applied configuration triggers no route requests.
            if (ReferenceEquals( this.routesToRemake , null )) return;

            // describe the operation...
            var description = "dual-domain routes across LDE following change of VTL/DDR configuration at " + this.cachedAt + ".";

            // inform
            SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Start , 0 , "Starting to remake " + description );

            // ask to be remade
            this.routingServer.MakeRoutes( this.routesToRemake );

            // inform
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + description);

            // done its job
            this.routesToRemake = null;
        }

        void OnConfigurationChanging( object sender , EventArgs e ) { CacheRoutes(); }
        void OnAppliedConfiguration( object sender , DualDomainRoutingConfigurationEventArgs e ) { RemakeRoutes(); }

        static Address GetSourceAddress( Route route ) { return route.Source.Address; }
        static Address GetDestinationAddress( Route route ) { return route.Destination.Address; }
    }
}
